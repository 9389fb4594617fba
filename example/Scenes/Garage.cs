// The Garage scene (build index 1): the car on its stand ("carpos"), the arrows that switch cars, the upgrades
// panel (seven stats, each with minus/plus, dots and cost), the colour buttons, the back button, the camera that
// eases toward its spot facing the car, and the Go button; clicking Go (OnMouseUp, a mouse click on its collider)
// loads the chosen map through the MainMenu this scene holds.
using UnityEngine;
using UnityEngine.UI;
using static Zalritor.Example.Kit;

namespace Zalritor.Example
{
    static class Garage
    {
        public static void Build()
        {
            var (cam, data, game, events) = Lobby.Common(false);
            cam.transform.position = new Vector3(0, 3, -8);
            var canvas = Root("Canvas");
            canvas.Add<Canvas>();
            var ui = Go("GarageUI", canvas).Add<GarageUI>();
            ui.loadingObj = Panel(ui.gameObject, "loading", false);
            Txt(ui.loadingObj, "Text", "Loading...");
            ui.upgradesPanel = Upgrades(ui.gameObject);
            Btn(ui.gameObject, "btnBack", "Back", ui.exitToLobby);
            var colors = Go("colors", ui.gameObject);
            foreach (var (name, color) in new[] { ("Red", Color.red), ("Blue", Color.blue), ("Green", Color.green), ("Yellow", Color.yellow) })
                Btn(colors, "color" + name, name).gameObject.Add<uiColorBtn>(b => b.colorID = colors.transform.childCount - 1).GetComponent<Image>().color = color;
            Root("Tracking").Add<PlayerActionTracking>();

            var stand = Root("Stand");
            var carpos = Go("carpos", stand);
            cam.Add<GarageCam>(c => { c.targetTF = Go("camPos", stand).At(0, 3, -8).transform; c.aimAt = carpos.transform; });
            var left = Arrow(stand, "ArrowLeft", -1, -4);
            var right = Arrow(stand, "ArrowRight", 1, 4);
            var skin = ScriptableObject.CreateInstance<GUISkin>();
            skin.customStyles = new[] { new GUIStyle("huge") };
            var blank = new Texture2D(1, 1);
            Clickable(stand, "btnGo", 0, -2).Add("btn_garage_Go").Set("leftArrow", left).Set("rightArrow", right)
                .Set("btnTexture", blank).Set("btnTextureOV", blank).Set("btnTextureLocked", blank).Set("customSkin", skin);
            var menu = Root("Menu");
            menu.Add<MainMenu>();
        }

        // A 3D button: renderer and collider, clicked with the mouse (OnMouseUp).
        static GameObject Clickable(GameObject parent, string name, float x, float y)
        {
            var g = Go(name, parent).At(x, y, 0);
            g.Art();
            g.Add<BoxCollider>();
            return g;
        }

        static GameObject Arrow(GameObject parent, string name, int dir, float x)
        {
            var g = Clickable(parent, name, x, 0);
            var blank = new Texture2D(1, 1);
            g.Add("btn_garage_Arrow2").Set("arrowDir", dir).Set("btnTexture", blank).Set("btnTextureOV", blank);
            return g;
        }

        // UpgradesUI: per stat a minus/plus pair (UpgradeBtn, named so change() reads the direction), dots and a cost.
        static GameObject Upgrades(GameObject parent)
        {
            var g = Panel(parent, "upgradesPanel");
            var plusMinus = Go("plusMinus", g);
            var costs = Go("costs", g);
            var dots = Go("dots", g);
            string[] stats = { "Speed", "GunDamage", "GunRecharge", "Shield", "ShieldRecharge", "Turbo", "TurboRecharge" };
            foreach (var stat in stats)
            {
                var pair = Go(stat, plusMinus);
                Btn<UpgradeBtn>(pair, "minus" + stat, "-");
                Btn<UpgradeBtn>(pair, "plus" + stat, "+");
                Txt(costs, "cost" + stat);
                Go("dots" + stat, dots).Add<Image>();
            }
            var dotImgs = new Sprite[Prefabs.Settings.maxUpgradeLevelPerStat + 1];
            for (int i = 0; i < dotImgs.Length; i++) dotImgs[i] = Kit.Sprite("dots" + i);
            g.Add<UpgradesUI>().Set("totalBucks", Txt(g, "totalBucks")).Set("dotsImgs", dotImgs)
                .Set("plusMinusPanel", plusMinus).Set("costsPanel", costs).Set("dotsPanel", dots);
            return g;
        }
    }
}
