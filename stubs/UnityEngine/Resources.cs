// Stand-in for the engine's Resources: there are no asset files here, so what nobody has put in
// with the stand-in's Add loads as null. The resources built into the engine (GetBuiltinResource)
// are always there: each is a blank object of its type, made when first asked for.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Resources
    {
        private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        private static readonly List<ResourceRequest> s_requests = new List<ResourceRequest>();
        private static readonly Dictionary<string, Object> s_builtin = new Dictionary<string, Object>();

        /// <summary>Stand-in only: puts an asset at a path, in the place of an asset file.</summary>
        public static void Add(string path, Object asset)
        {
            s_assets[path] = asset;
        }

        public static Object Load(string path)
        {
            Object asset;
            return s_assets.TryGetValue(path, out asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            return asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string key = typeof(T).FullName + ":" + path;
            Object resource;
            if (!s_builtin.TryGetValue(key, out resource) || resource == null)
            {
                resource = (Object)Activator.CreateInstance(typeof(T), true);
                resource.name = System.IO.Path.GetFileNameWithoutExtension(path);
                s_builtin[key] = resource;
            }
            return (T)resource;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            request.m_path = path;
            request.m_type = type;
            s_requests.Add(request);
            return request;
        }

        /// <summary>Called by the loop at the start of a frame: finishes the loads asked for since the last one.</summary>
        internal static void ProcessPendingRequests()
        {
            ResourceRequest[] requests = s_requests.ToArray();
            s_requests.Clear();
            foreach (ResourceRequest request in requests)
                request.Finish();
        }

        /// <summary>Forgets the assets put in with Add and the loads asked for, for a fresh start.</summary>
        internal static void Reset()
        {
            s_assets.Clear();
            s_requests.Clear();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
