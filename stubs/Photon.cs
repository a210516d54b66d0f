// Stand-in for Photon PUN (Photon.Pun) and REPOLib's NetworkPrefabs: this client is the whole room, so an RPC
// to all runs here, and PhotonNetwork.Instantiate copies the prefab that REPOLib registered under that name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public enum RpcTarget { All }

    public class PhotonView : MonoBehaviour
    {
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (MonoBehaviour b in gameObject.components.OfType<MonoBehaviour>())
            {
                MethodInfo m = b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null && m.IsDefined(typeof(PunRPC))) m.Invoke(b, parameters);
            }
        }
    }

    public static class PhotonNetwork
    {
        internal static readonly Dictionary<string, GameObject> prefabs = new();
        public static bool IsMasterClient = true;

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation) =>
            prefabs.TryGetValue(prefabName, out GameObject prefab) ? UnityEngine.Object.Instantiate(prefab, position, rotation) : null;
    }
}

namespace REPOLib.Modules
{
    public static class NetworkPrefabs
    {
        public static void RegisterNetworkPrefab(GameObject prefab) => Photon.Pun.PhotonNetwork.prefabs[prefab.name] = prefab;
    }
}
