/*
 * Checks that a PersistentDataObject survives loading "1_MainMenu" with the int it stored. It also
 * checks that a second one made alongside it is destroyed after one engine step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("engine")]
public class EngineTests : Game
{
    [Fact]
    public void PersistentSingletonSurvivesSceneLoadAndDuplicateIsDestroyed()
    {
        PersistentDataObject first = Make<PersistentDataObject>();
        PersistentDataObject second = Make<PersistentDataObject>();
        first.SetInt(INT_PARAMS.ftueStepNumber, 3);
        Host.Step();
        // Unity's overloaded == reports a destroyed object as null, so this holds once the
        // duplicate is gone.
        Assert.True(second == null);
        SceneManager.LoadScene("1_MainMenu");
        Host.Step();
        Assert.Equal("1_MainMenu", SceneManager.GetActiveScene().name);
        Assert.Same(first, PersistentDataObject.instance);
        Assert.Equal(3, PersistentDataObject.instance.GetInt(INT_PARAMS.ftueStepNumber));
    }
}
