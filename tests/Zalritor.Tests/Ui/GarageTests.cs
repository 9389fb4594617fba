// UI-1 garage: arrows switch cars (rank/level locks), upgrades bought with MotorBucks, colour, back to the lobby.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Zalritor.Tests.Ui.K;

namespace Zalritor.Tests.Ui
{
    /// <summary>
    /// Drives the garage scene through one shared builder. Garage registers an empty Lobby scene
    /// and builds the garage with one car prefab per level requirement, a seven-row upgrades panel
    /// and two arrow objects. It then steps two frames and returns the arrows and the panel. The
    /// first test takes one player through choosing an open car, buying and refunding upgrades,
    /// painting the car and leaving. The second test checks that locked cars are displayed but
    /// never become the chosen car. Each test resets the engine host and sets the login, experience
    /// and rank statics that the lock and upgrade code reads.
    /// </summary>
    public class GarageTests
    {
        /// <summary>
        /// Each car is made as an asset rather than a scene object, so the garage spawns its own
        /// instance of it.
        /// </summary>
        static GameObject Car(string n) => EngineHost.MakeAsset(() => { var c = Go(n); c.Art(); return c; });

        // Garage scene: "carpos", arrows (renderer + collider), UpgradesUI with 7 stats (minus/plus, cost, dots).
        static (GameObject left, GameObject right, GameObject upg) Garage(int[] reqLevel, int[] reqRank = null)
        {
            GameObject left = null, right = null, upg = null;
            EngineHost.RegisterScene("Lobby", () => { });
            Scene("Garage", s =>
            {
                // There is one prefab per requirement, named Car1, Car2 and so on, so the car
                // numbers that chosenCarNum holds are 1-based.
                s.carPrefabs = reqLevel.Select((_, i) => Car("Car" + (i + 1))).ToArray();
                s.reqLevelCars = reqLevel;
                s.reqRankCars = reqRank ?? new int[reqLevel.Length];
                // With a cap of 2 per stat, the third plus click below is refused. The balance
                // traces as 100 − 10 = 90 after level 1 and 90 − 30 = 60 after level 2.
                s.maxUpgradeLevelPerStat = 2;
                s.costForUpgradeCoef = 10;
                s.startCash = 100; s.bucksPerLevel = 0;
            }, () =>
            {
                Go("Tracking").Add<PlayerActionTracking>();
                upg = Go("upgradesPanel");
                GameObject pm = Go("plusMinus", upg), costs = Go("costs", upg), dots = Go("dots", upg);
                // In row i, minus is child 0 and plus is child 1. The panel's children end up as
                // plusMinus 0, costs 1 and dots 2, and the test's GetChild paths depend on that
                // order.
                for (int i = 0; i < 7; i++)
                {
                    var pair = Go("stat" + i, pm);
                    foreach (var n in new[] { "minus", "plus" }) { var b = Go(n, pair); b.Add<Image>(); b.Add<UpgradeBtn>(); }
                    Txt(costs, "cost" + i);
                    Go("dot" + i, dots).Add<Image>();
                }
                // The three dot sprites cover the levels 0, 1 and 2 that a stat can reach under
                // the cap.
                var ui = upg.Add<UpgradesUI>().Set("totalBucks", Txt(upg, "totalBucks")).Set("plusMinusPanel", pm).Set("costsPanel", costs)
                    .Set("dotsPanel", dots).Set("dotsImgs", Enumerable.Range(0, 3).Select(i => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero)).ToArray());
                Go("GarageUI").Add<GarageUI>(g => g.upgradesPanel = upg);
                Go("carpos").transform.position = new Vector3(0, 0, 5);
                // An arrowDir of −1 steps to the previous car and +1 to the next one.
                GameObject Arrow(string n, int dir) { var a = Go(n); a.Art(); a.Add<BoxCollider>(); a.Add("btn_garage_Arrow2").Set("arrowDir", dir); return a; }
                left = Arrow("ArrowLeft", -1); right = Arrow("ArrowRight", 1);
            });
            EngineHost.Step(2);
            return (left, right, upg);
        }

        [Fact]
        public void UI_1_ChooseCarBuyUpgradePaintAndReturn()
        {
            EngineHost.Reset();
            // The same name goes into both login fields, and upgrade keys such as bob.2.1 are
            // built from it.
            Game.login = phpLogin.formLogin = "bob"; phpLogin.curXP = 22500; Game.curRank = 0;   // level 3
            var (left, right, upg) = Garage(new[] { 0, 2 });
            // This moves from car 1 (level 0) to car 2, which needs level 2 and is open at level
            // 3.
            right.SendMessage("OnMouseUp");
            NoErrors();
            Assert.Equal(2, Game.chosenCarNum);
            Assert.Equal(2, PlayerPrefs.GetInt("CarChoiceNum"));
            var car = (GameObject)T("btn_garage_Arrow2").Get("garageCar");
            Assert.StartsWith("Car2", car.name);
            Assert.Equal(new Vector3(0, 0, 5), car.transform.position);

            // Plus button of stat row 0: panel child 0, row 0, button 1.
            var plus = upg.transform.GetChild(0).GetChild(0).GetChild(1).gameObject;
            EngineHost.Click(plus);
            Assert.Equal(1, PlayerPrefs.GetInt("bob.2.1"));
            Assert.Equal(90, phpLogin.curMotorBucks);
            Assert.Equal("$90", upg.transform.Find("totalBucks").GetComponent<Text>().text);
            Assert.Equal("$30", upg.transform.GetChild(1).GetChild(0).GetComponent<Text>().text);
            EngineHost.Click(plus); EngineHost.Click(plus);   // second buys level 2 (maxed), third is refused
            Assert.Equal(60, phpLogin.curMotorBucks);
            Assert.Equal("Maxed", upg.transform.GetChild(1).GetChild(0).GetComponent<Text>().text);
            // Minus is the sibling at index 0 of the plus button; undoing level 2 gives back its
            // 30.
            EngineHost.Click(plus.transform.parent.GetChild(0).gameObject);   // minus refunds the last level
            Assert.Equal(90, phpLogin.curMotorBucks);

            // The paint colour is read from the button's own Image, and the next frame lets the
            // button start before it is clicked.
            var paint = Btn(Go("Canvas"), "red").gameObject.Add<uiColorBtn>();
            paint.GetComponent<Image>().color = Color.red;
            EngineHost.Step();
            EngineHost.Click(paint.gameObject);
            Assert.Equal(Color.red, car.GetComponent<Renderer>().material.color);

            // Lobby was registered by Garage, so the scene switch has a target.
            GarageUI.s.exitToLobby();
            EngineHost.Step();
            Assert.Equal("Lobby", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.NotNull(PlayerActionTracking.s.GetMostRecentAction(PlayerActionTracking.ActionType.ClickedReturnToLobbyFromGarage));
            NoErrors();
        }

        [Fact]
        public void UI_1_LockedCarsAreShownButNotChosen()
        {
            EngineHost.Reset();
            Game.login = phpLogin.formLogin = "bob"; phpLogin.curXP = 22500; Game.curRank = 0;
            var (left, right, upg) = Garage(new[] { 0, 5, 999999, 0 }, new[] { 0, 0, 0, 4 });
            // Three right presses show cars 2, 3 and 4 in turn. Each one hides the upgrades panel
            // and leaves car 1 chosen.
            foreach (var locked in new[] { 2, 3, 4 })   // level 5 > 3; coming soon; rank required while unranked
            {
                right.SendMessage("OnMouseUp");
                Assert.True(Game.curChoiceLocked);
                Assert.False(upg.activeSelf);
                Assert.Equal(1, Game.chosenCarNum);
            }
            Game.curRank = 3;   // rank 3 is better than the required 4
            // Left shows car 3, which is still locked by its level, and right goes back to car 4,
            // which the new rank now allows.
            left.SendMessage("OnMouseUp"); right.SendMessage("OnMouseUp");
            Assert.Equal(4, Game.chosenCarNum);
            Assert.True(upg.activeSelf);
            Game.login = "zalritor";   // the developer login unlocks all
            // Only Game.login changes, while phpLogin.formLogin stays bob; car 3, with its
            // unreachable level, becomes the chosen car.
            left.SendMessage("OnMouseUp");
            Assert.Equal(3, Game.chosenCarNum);
        }
    }
}
