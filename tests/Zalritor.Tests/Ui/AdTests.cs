// UI-13 daily XP offer and its rewarded ad: the offer shows after login when more than 4 h passed; the ad SDK
// stand-ins play no ad, so the reward stays behind the ad.
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Zalritor.Tests.Ui.K;

namespace Zalritor.Tests.Ui
{
    public class AdTests
    {
        /// <summary>
        /// Builds a lobby for one ad publisher with a daily-offer UI and returns the offer
        /// component after one frame.
        /// </summary>
        static DailyEarnXP Lobby(Publisher publisher)
        {
            DailyEarnXP d = null;
            Scene("Lobby", s => { s.targetPublisher = publisher; s.calcLevelDivider = 50; }, () =>
            {
                Go("Login").Add<phpLogin>(p => p.enabled = false);   // logs in through the site; here the test plays its part
                Go("RewardAd").Add<RewardAd>();
                var canvas = Go("Canvas");
                var panel = Go("offerRewardPanel", canvas);
                d = Go("DailyEarnXP", canvas).Add<DailyEarnXP>(x =>
                {
                    x.openBtn = Btn(canvas, "openBtn");
                    // The test wires this button itself so that clicking it opens the offer panel.
                    x.openBtn.onClick.AddListener(() => panel.SetActive(true));
                    x.confirmBtn = Btn(panel, "confirmBtn");
                    x.offerDescriptionText = Txt(panel, "description");
                    x.offerRewardPanel = panel;
                });
                // The panel starts hidden and is only shown through openBtn.
                panel.SetActive(false);
            });
            // Confirming starts the rewarded ad.
            d.confirmBtn.onClick.AddListener(RewardAd.s.startRewardAd);
            EngineHost.Step();
            return d;
        }

        static void Login(int secondsSinceLast)
        {
            // updateXPstats works out the level from curXP. 22,500 XP gives level 3 with the
            // divider of 50 set in Lobby.
            phpLogin.formLogin = "bob"; phpLogin.curXP = 22500; phpLogin.updateXPstats();   // level 3
            // The time since the last login is in seconds, and the offer needs more than 4 hours
            // of it.
            phpLogin.s.playerLoginData = new phpLogin.PlayerLoginData { timeSinceLastLogin = secondsSinceLast, blockedLogins = "" };
            phpLogin.s.Call("becomeLogged");
        }

        [Fact]
        public void UI_13_OfferShowsAfterFourHoursAndTheAdGivesNoXpWithoutAnAd()
        {
            // The same flow must hold for each publisher, each in a freshly reset engine.
            foreach (var pub in new[] { Publisher.None, Publisher.Poki, Publisher.CrazyGames })
            {
                EngineHost.Reset();
                var d = Lobby(pub);
                Assert.False(d.openBtn.gameObject.activeSelf);
                // Five hours is more than four, so the offer button appears.
                Login(5 * 3600);
                Assert.True(d.openBtn.gameObject.activeSelf);
                Assert.Equal("EARN 5,225 XP", d.openBtn.GetComponentInChildren<Text>().text);
                Assert.Equal("Watch an Ad for 5,225 XP?", d.offerDescriptionText.text);
                EngineHost.Click(d.openBtn.gameObject);
                EngineHost.Click(d.confirmBtn.gameObject);
                // No ad plays, so the failure is logged, the panel closes and the XP stays at
                // 22,500.
                Assert.Contains(EngineHost.Logs, l => l.Contains("RewardAd Failed!"));
                Assert.False(d.offerRewardPanel.activeSelf);
                Assert.Equal(22500, phpLogin.curXP);
                Assert.True(DailyEarnXP.loginIsQualified);
                NoErrors();
            }
        }

        [Fact]
        public void UI_18_PokiIsReachableAndHidesItsObjectsOnAwake()
        {
            EngineHost.Reset();
            var other = Go("otherPublisherBtn");
            // The object starts inactive so disableOnAwake is set before Awake runs. Activating it
            // then registers Poki.s and hides the listed objects.
            var g = Go("Poki", null, false);
            var poki = g.Add<Poki>(p => p.disableOnAwake = new[] { other });
            g.SetActive(true);
            Assert.Same(poki, Poki.s);
            Assert.False(other.activeSelf);
        }

        [Fact]
        public void UI_13_NoOfferWithinFourHours()
        {
            EngineHost.Reset();
            // The flag is static, and the previous test may have left it true.
            DailyEarnXP.loginIsQualified = false;
            var d = Lobby(Publisher.None);
            // Three hours is under the four-hour mark, so there is no offer and the flag stays
            // false.
            Login(3 * 3600);
            Assert.False(d.openBtn.gameObject.activeSelf);
            Assert.False(DailyEarnXP.loginIsQualified);
        }
    }
}
