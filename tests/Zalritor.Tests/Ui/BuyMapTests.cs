// UI-14 buy or choose farm land with the in-game Bucks kept in PlayerPrefs.
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalritor.Core.Keys;
using Zalritor.UI;
using static Zalritor.Tests.Ui.K;

namespace Zalritor.Tests.Ui
{
    public class BuyMapTests
    {
        [Fact]
        public void UI_14_BuyLandWithBucksThenFarmLoads()
        {
            EngineHost.Reset();
            // The player starts with 1,000 bucks.
            PlayerPrefs.SetInt("bucks", 1000);
            // "Farm" is registered empty so the load after buying has a target.
            EngineHost.RegisterScene("Farm", () => { });
            Button owned = null, ten = null, twenty = null;
            Text purchased = null;
            Scene("Lobby", null, () =>
            {
                var canvas = Go("Canvas");
                Go("LoadScene").Add<LoadScene>(l => l.loadingObj = Go("loading", canvas, false));
                var done = Go("purchasedPanel", canvas, false);
                purchased = Txt(done, "Text");
                var panel = Go("BuyMapsPanel", canvas);
                // Builds a land button for a given size and price. Price 0 stands for land already
                // owned.
                Button Land(int size, int price)
                {
                    var b = Btn(panel, "land" + size);
                    b.gameObject.Add<ButtonTextPointer>();
                    b.gameObject.Add<BuyMapBtn>(m => { m.size = size; m.price = price; });
                    return b;
                }
                owned = Land(5, 0); ten = Land(10, 500); twenty = Land(20, 5000);
                panel.Add<BuyMapsPanel>(p => { p.playerBucksTxt = Txt(canvas, "bucks"); p.playerNetWorthTxt = Txt(canvas, "worth"); p.purchasedPanel = done; });
            });
            EngineHost.Step();
            string Label(Button b) => b.GetComponentInChildren<Text>().text;
            // Owned land shows no price.
            Assert.Equal("5 Acres\n", Label(owned));
            Assert.Equal("10 Acres\n$500", Label(ten));
            Assert.False(twenty.IsInteractable());   // 5,000 is more than the player has
            // Passes if the click is refused or does not choose map 4.
            Assert.False(EngineHost.Click(twenty.gameObject) && ClientData.chosenMapID == 4);

            // Buying the 10-acre land costs 500, leaving 1000 - 500 = 500 bucks, marks it as owned
            // and chooses map 2.
            EngineHost.Click(ten.gameObject);
            Assert.Equal(2, ClientData.chosenMapID);
            Assert.Equal(500, PlayerPrefs.GetInt("bucks"));
            Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.OwnedMap(10)));
            Assert.Equal("You Purchased\n10 Acres!", purchased.text);
            // The Farm scene loads after a delay, so 1.6 s are stepped before checking it.
            EngineHost.StepSeconds(1.6f);
            Assert.Equal("Farm", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            NoErrors();
        }
    }
}
