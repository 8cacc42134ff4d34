// Runs the plugin as the host joins it, in the example's world: the skin, its shaders and its token, then the skin's error paths.
// The plugin's statics, the detours and the game's catalogs belong to the process, so all tests stay in this class.
using LeanFiendskin.Example;
using RoR2;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using Xunit;

/// <summary>
/// xUnit makes a new instance of this class for each test, so each test gets its own log writer.
/// </summary>
public class LeanFiendskinPluginTests
{
    private readonly StringWriter log = new StringWriter();

    public LeanFiendskinPluginTests()
    {
        // Console.SetOut redirects output for the whole process, so the plugin's warning and error
        // lines land in this test's log.
        Console.SetOut(log);
    }

    /// <summary>
    /// SetBodyPrefabs in Build resets the catalog's availability. Callbacks queued after that run
    /// when World.Start calls MakeAvailable.
    /// </summary>
    private static Language Start(GameObject voidSurvivorBody)
    {
        var language = World.Build(voidSurvivorBody);
        World.Start(language);
        return language;
    }

    [Fact]
    public void VoidSurvivorBodyGetsTheLeanfiendSkin()
    {
        var body = World.VoidSurvivorBody();
        var model = body.GetComponent<ModelLocator>().modelTransform.gameObject;
        var controller = model.GetComponent<ModelSkinController>();
        var oldSkins = controller.skins;
        var renderers = model.GetComponentsInChildren<Renderer>(true);
        Start(body);

        // The default body has four skins, so the added skin sits at index 4, after the originals
        // in their original order.
        var skin = controller.skins[4];
        Assert.Equal(oldSkins.Append(skin), controller.skins);
        // FindBodyIndex gives 1 because Build puts CommandoBody first. Assert.Same checks that the
        // catalog holds the controller's own array.
        Assert.Same(controller.skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)]);
        Assert.Equal(("Leanfiend", "ZALDATEC_SKIN_LEANFIEND_NAME", "LeanfiendIcon"), (skin.name, skin.nameToken, skin.icon.name));
        Assert.Same(model, skin.rootObject);
        // The base skins are the last two originals, last first: VoidSurvivorSkin4, then
        // VoidSurvivorSkin3.
        Assert.Equal(new[] { oldSkins[3], oldSkins[2] }, skin.baseSkins);
        // GetComponentsInChildren lists renderers in parenting order, body at 0 and head at 1. The
        // skin lists the head first.
        Assert.Equal(new[] { ("marleanfiendhead", renderers[1]), ("marLeanfiend", renderers[0]) }, skin.rendererInfos.Select(info => (info.defaultMaterial.name, info.renderer)));
        Assert.All(skin.rendererInfos, info => Assert.Equal((ShadowCastingMode.On, false), (info.defaultShadowCastingMode, info.ignoreOverlays)));
        Assert.Equal(new[] { ("mdlVoidSurvivorHead", renderers[1]), ("mdlVoidSurvivorBody", renderers[0]) }, skin.meshReplacements.Select(replacement => (replacement.mesh.name, replacement.renderer)));
        Assert.Empty(skin.gameObjectActivations);
        Assert.Empty(skin.minionSkinReplacements);
        Assert.Empty(skin.projectileGhostReplacements);
        Assert.Null(skin.unlockableDef);
        // An empty log means no warning or error line was written during the whole start.
        Assert.Empty(log.ToString());
        // The mute is off again: a new, empty SkinDef's Awake runs and throws.
        Assert.ThrowsAny<Exception>(() => ScriptableObject.CreateInstance<SkinDef>());
    }

    [Fact]
    public void SkinMaterialsGetTheGameShader()
    {
        Start(World.VoidSurvivorBody());

        var shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
        // Index [1][4] means body 1, after CommandoBody, and skin 4, after the four originals.
        // Same checks that each material holds the exact shader object Build registered.
        Assert.All(BodyCatalog.skins[1][4].rendererInfos, info => Assert.Same(shader, info.defaultMaterial.shader));
    }

    [Fact]
    public void SkinNameTokenStaysEachTimeStringsLoad()
    {
        var language = Start(World.VoidSurvivorBody());

        Assert.Equal("LeanFiend", language.GetLocalizedStringByToken("ZALDATEC_SKIN_LEANFIEND_NAME"));
        Assert.Equal("Void Fiend", language.GetLocalizedStringByToken("VOIDSURVIVOR_BODY_NAME"));
        // LoadStrings replaces the whole dictionary with a copy of the source. The token can still
        // be found afterwards only if it is set again after this load.
        language.LoadStrings();
        Assert.Equal("LeanFiend", language.GetLocalizedStringByToken("ZALDATEC_SKIN_LEANFIEND_NAME"));
    }

    [Fact]
    public void BrokenBodiesKeepTheirSkinsAndLogWhy()
    {
        // This ModelLocator has no modelTransform, which leads to the NullReferenceException case
        // below.
        var withoutModel = new GameObject("VoidSurvivorBody");
        withoutModel.AddComponent<ModelLocator>();
        var withoutController = new GameObject("VoidSurvivorBody");
        withoutController.AddComponent<ModelLocator>().modelTransform = new GameObject("mdlVoidSurvivor").transform;
        var failed = "[Warning:LeanFiendskin] Failed to add \"Leanfiend\" skin ";
        // MageBody leaves no body named VoidSurvivorBody in the catalog. skinCount 2 is too few
        // for the two base skins taken from the end. rendererCount 1 leaves no head renderer at
        // index 1.
        var cases = new (GameObject Body, string Log)[]
        {
            (new GameObject("MageBody"), failed + "because \"VoidSurvivorBody\" doesn't exist"),
            (new GameObject("VoidSurvivorBody"), failed + "to \"VoidSurvivorBody\" because it doesn't have \"ModelLocator\" component"),
            (withoutController, failed + "to \"VoidSurvivorBody\" because it doesn't have \"ModelSkinController\" component"),
            (withoutModel, failed + "to \"VoidSurvivorBody\"\n[Error  :LeanFiendskin] System.NullReferenceException"),
            (World.VoidSurvivorBody(skinCount: 2), "Field causing issue: Base Skins\n[Error  :LeanFiendskin] System.IndexOutOfRangeException"),
            (World.VoidSurvivorBody(rendererCount: 1), "Field causing issue: Renderer Infos\n[Error  :LeanFiendskin] System.IndexOutOfRangeException")
        };
        foreach (var (body, expected) in cases)
        {
            // Clearing the log on each pass makes Contains see only this case's lines.
            log.GetStringBuilder().Clear();
            var language = World.Build(body);
            // Each inner array is copied before start, so the later comparison catches items
            // written into existing arrays as well as entries that were replaced.
            var skins = BodyCatalog.skins.Select(bodySkins => bodySkins.ToArray()).ToArray();
            World.Start(language);

            // Assert.Equal compares the jagged arrays item by item. After any failure, every
            // body's skins must match what they held before start.
            Assert.Equal(skins, BodyCatalog.skins);
            Assert.Contains(expected, log.ToString());
        }
    }
}
