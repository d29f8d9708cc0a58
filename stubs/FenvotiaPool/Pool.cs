// Stand-in for the FenvotiaPool object pool plug-in: Pool<T> and IPooleableObject.
using System.Collections.Generic;

namespace FenvotiaPool
{
    public interface IPooleableObject
    {
        IPooleableObject Generate();
        void DestroyObject();
    }

    /// <summary>Keeps released objects and hands them out again, longest idle first; new ones come from
    /// template.Generate().</summary>
    public class Pool<T> where T : IPooleableObject
    {
        readonly T template;
        readonly Queue<T> free = new Queue<T>();

        public Pool(T template) { this.template = template; }

        /// <summary>Fills the pool up to size with generated objects, or destroys the ones beyond it.</summary>
        public void SetSize(int size)
        {
            while (free.Count < size) free.Enqueue((T)template.Generate());
            while (free.Count > size) free.Dequeue().DestroyObject();
        }

        public T Take() { return Take(true); }

        /// <summary>An empty pool generates a new object when generateIfEmpty, else gives default.</summary>
        public T Take(bool generateIfEmpty)
        {
            if (free.Count == 0) return generateIfEmpty ? (T)template.Generate() : default(T);
            return free.Dequeue();
        }

        /// <summary>Keeps the object for reuse. It stays alive: callers still park and deactivate it after releasing.</summary>
        public void Release(T obj)
        {
            if (!free.Contains(obj)) free.Enqueue(obj);
        }
    }
}
