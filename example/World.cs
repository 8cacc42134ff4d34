// The host's part, shared by the example and the tests: the game's world, and the plugin's start as
// BepInEx and the game give it.
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LeanFiendskin.Example
{
    public static class World
    {
        // The game's content: its HGStandard shader, a few of its strings, and its body prefabs,
        // with VoidSurvivorBody (or the body given in its place) not first.
        public static Language Build(GameObject voidSurvivorBody)
        {
            Addressables.assets["RoR2/Base/Shaders/HGStandard.shader"] = new Shader { name = "HGStandard" };
            BodyCatalog.SetBodyPrefabs(new GameObject("CommandoBody"), voidSurvivorBody);
            return new Language(new Dictionary<string, string>
            {
                ["COMMANDO_BODY_NAME"] = "Commando",
                ["VOIDSURVIVOR_BODY_NAME"] = "Void Fiend"
            });
        }

        // A ModelLocator whose model holds the body's skins and its renderers: the body's (index 0), then the head's (index 1).
        public static GameObject VoidSurvivorBody(int skinCount = 4, int rendererCount = 2)
        {
            var model = new GameObject("mdlVoidSurvivor");
            model.AddComponent<ModelSkinController>().skins = Enumerable.Range(1, skinCount).Select(number => new SkinDef { name = "VoidSurvivorSkin" + number }).ToArray();
            foreach (var rendererName in new[] { "BodyRenderer", "HeadRenderer" }.Take(rendererCount))
            {
                new GameObject(rendererName).AddComponent<Renderer>().transform.SetParent(model.transform);
            }
            var body = new GameObject("VoidSurvivorBody");
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            return body;
        }

        // BepInEx adds the plugin to its manager object (Awake, Start); then the game starts up:
        // the body catalog becomes available and the language loads its strings.
        public static void Start(Language language)
        {
            new GameObject("BepInEx_Manager").AddComponent<LeanFiendskinPlugin>();
            BodyCatalog.availability.MakeAvailable();
            language.LoadStrings();
        }
    }
}
