/*
 * The program's own object container: one shared instance per type (the open FormProject, the
 * open reference preview, ...), registered, looked up and removed by type.
 */
using System;
using System.Collections.Generic;

namespace StyletIoC
{
    public class ProjectContainer
    {
        public static ProjectContainer Current { get; } = new ProjectContainer();

        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();

        /// <summary>登记 T 的唯一实例，替换已有的。</summary>
        public void RegisterSingleton<T>(T instance) where T : class
        {
            lock (_singletons) _singletons[typeof(T)] = instance;
        }

        /// <summary>T 的已登记实例；没有时为 null。</summary>
        public T Get<T>() where T : class
        {
            lock (_singletons) return _singletons.TryGetValue(typeof(T), out var instance) ? (T)instance : null;
        }

        public void Unregister<T>() where T : class
        {
            lock (_singletons) _singletons.Remove(typeof(T));
        }
    }
}
