/// <summary>
/// First-time-user steps in the order the game walks them; the number is reported, so new steps
/// go at the end. Level 1 with the tutorial, the menu tutorial, then the next battle (_2.._6).
/// </summary>
public enum FTUE_STEP_NAME {
	CargaPantallaUnity, CargaPantallaSkull, PulsaTocarParaEmpezar, EmpiezaCarga_1, TerminaCarga_1,
	PulsaConstruir_1, PulsaConstruccion_1, PulsaStartBattle_1, ApareceReady_1, ApareceGo_1,
	PulsaCargarFlecha, GolpeaZombie_1, PulsaX5, PulsaPantalla, GolpeaZombie_2,
	ApareceConstruyeTorres_1, PulsaStartBattle_2, ApareceReady_2, ApareceGo_2,
	PulsaStartBattle_3, ApareceReady_3, ApareceGo_3,
	ApareceReward_1, PulsaReward_1, PulsaAbrirCofre_1,
	CogeRecompensa_1_1, CogeRecompensa_1_2, CogeRecompensa_1_3, CogeRecompensa_1_4,
	PulsaBack_1, CargaMenuPrincipal, PulsaObjeto, CargaPantallaUpgrade, PulsaUpgrade, PulsaCerrarUpgrade,
	PulsaBack_2, PulsaEn3Energia, PulsaLevel1x0, PulsaLevel2x12, PulsaBows, PulsaBowsLevel1,
	PulsaBracers, PulsaBracersLevel1,
	CargaPantalla, ApareceConstruyeTorres_2, PulsaStartBattle_4, ApareceReady_4, ApareceGo_4, TerminaOleada_1_1,
	PulsaStartBattle_5, ApareceReady_5, ApareceGo_5, TerminaOleada_1_2,
	PulsaStartBattle_6, ApareceReady_6, ApareceGo_6, TerminaOleada_1_3,
	ApareceReward_2, PulsaReward_2, PulsaAbrirCofre_2, CogeRecompensa_2_1, CogeRecompensa_2_2,
	PulsaBack_3, FinFtue
}
