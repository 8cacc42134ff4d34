// Plays the host's part, the game's and BepInEx's: builds the game's world, loads the plugin,
// lets the game start up, and prints what the plugin left.
using LeanFiendskin.Example;
using RoR2;
using System;
using System.Linq;

// World.Build has to run before World.Start. Build fills the body catalog and the language source.
// Start then makes the catalog available and loads the strings, and the skin's name lookup below
// reads those strings.
var language = World.Build(World.VoidSurvivorBody());
World.Start(language);

var body = BodyCatalog.FindBodyPrefab("VoidSurvivorBody");
var skins = body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>().skins;
var bodyIndex = (int)BodyCatalog.FindBodyIndex(body);
Console.WriteLine("VoidSurvivorBody's skins: " + string.Join(", ", skins.Select(skin => skin.name)));
// == on arrays compares references, so "(the same array)" means the catalog entry is the
// controller's own array and not a copy with equal items.
Console.WriteLine("BodyCatalog.skins[" + bodyIndex + "]: " + string.Join(", ", BodyCatalog.skins[bodyIndex].Select(skin => skin.name)) + (BodyCatalog.skins[bodyIndex] == skins ? " (the same array)" : " (another array)"));
// ^1 is the last element. With the default four skins, that is the skin at index 4.
var newSkin = skins[^1];
// icon?.name keeps a skin with no icon from throwing and prints nothing for it.
Console.WriteLine("New skin: " + newSkin.name + ", nameToken " + newSkin.nameToken + " = \"" + language.GetLocalizedStringByToken(newSkin.nameToken) + "\", icon " + newSkin.icon?.name);
Console.WriteLine("Base skins: " + string.Join(", ", newSkin.baseSkins.Select(skin => skin.name)));
foreach (var info in newSkin.rendererInfos)
{
    Console.WriteLine("Renderer info: " + info.renderer.gameObject.name + " gets " + info.defaultMaterial.name + " with shader " + info.defaultMaterial.shader?.name + ", shadows " + info.defaultShadowCastingMode);
}
foreach (var replacement in newSkin.meshReplacements)
{
    Console.WriteLine("Mesh replacement: " + replacement.renderer.gameObject.name + " gets " + replacement.mesh.name);
}
