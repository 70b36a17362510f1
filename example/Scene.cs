using MSCLoader;
using UnityEngine;

namespace Example
{
    /// <summary>The small scene the mods run in: the player, a floor and props.</summary>
    public static class Scene
    {
        public static GameObject Make(string name, Vector3 position, Transform parent = null, bool active = true)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(parent, false);
            obj.transform.position = position;
            obj.SetActive(active);
            return obj;
        }

        public static GameObject Box(GameObject obj, Vector3 size, bool body = true)
        {
            obj.AddComponent<BoxCollider>().size = size;
            if (body) obj.AddComponent<Rigidbody>();
            return obj;
        }

        public static void Build()
        {
            var player = Make("PLAYER", new Vector3(0, 1, 0));
            player.tag = "Player";
            player.AddComponent<CharacterController>();
            player.AddComponent<Rigidbody>();
            var camera = Make("FPSCamera", new Vector3(0, 1.8f, 0), player.transform);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            Box(Make("Floor", new Vector3(0, -0.5f, 0)), new Vector3(100, 1, 100), body: false);

            // Props in front of the player: a crate, a barrel whose collider is on a child, a sign with no body.
            Box(Make("crate", new Vector3(0, 1.8f, 5)), Vector3.one);
            var barrel = Make("barrel", new Vector3(3, 1.8f, 5));
            barrel.AddComponent<Rigidbody>();
            Box(Make("barrel body", new Vector3(3, 1.8f, 5), barrel.transform), Vector3.one, body: false);
            Box(Make("sign", new Vector3(-3, 1.8f, 5)), Vector3.one, body: false);
        }
    }
}
