// FLOW-2..11, 17: the Lobby against the site and room server stand-in, one test per job (and the faults they rest on).
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalritor.Server;

namespace Zalritor.Tests.Flow
{
    public class LobbyFlowTests : LobbyKit
    {
        // An account made at the site as the game's create form posts it.
        string Account(string login, string nick)
        {
            using var http = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
                { ["formLogin"] = login, ["formPassword"] = "secret", ["formNickname"] = nick, ["guiMode"] = "newAccount" });
            return http.PostAsync(url + "/g/Zalritor/php/playerLogin.php", form).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void FLOW_2_SiteConfigStartsTheRoomServerConnection()
        {
            Connected(s => PlayerPrefs.SetString("savedLogin", "ann"));
            Assert.Equal(url, Resources.Load<SOA.StringVar>("Net/MartianRtEndpoint").Value);
            Assert.IsType<Zalritor.Net.Colyseus.ColyseusProvider>(NetworkProvider.Current);
            Assert.Equal("ann", LoginPanel.s.inputLogin.text);
            Assert.StartsWith("Noob ", PhotonNetwork.playerName);
            Assert.Equal("Welcome to Zalritor !", Info);
        }

        [Fact]
        public void FLOW_2_OlderVersionIsSentToTheDownload()
        {
            Site.Settings.fullGameURL = "http://get.example/zalritor";
            try
            {
                Lobby(s => s.pcVersion = "99");
                var w = WrongVersionPanel.s;
                Until(() => w.panelObj.activeSelf);
                Assert.Equal("You are using version: 99", w.infoTxt.text);
                Assert.Equal("Download v100", w.downloadBtn.GetComponentInChildren<Text>().text);
                EngineHost.StepSeconds(3);
                Assert.False(PhotonNetwork.connected);
                Click(w.downloadBtn);
                Assert.Equal("http://get.example/zalritor", EngineHost.OpenedUrls.Single());
            }
            finally { Site.Settings.fullGameURL = ""; }
        }

        [Fact]
        public void FLOW_3_DisconnectCauseIsLoggedAtTheSite()
        {
            Connected();
            phpLogin.disconnectCause = "ConnectionFail: ServerTimeout";
            Until(() => phpLogin.disconnectCause == "");
            Assert.True(PhotonNetwork.connected);
            Assert.Equal(NetStatus.Offline, NetworkStatus.curStatus);
        }

        [Fact]
        public void FLOW_4_LogInWithAnAccount()
        {
            Account("ann", "Ann");
            Connected();
            LogIn("ann", "secret");
            Assert.Equal("ann", Game.login);
            Assert.NotEmpty(phpLogin.scoreKey);
            Assert.Equal(NetStatus.Connected, NetworkStatus.curStatus);
            Assert.Equal("ann", PlayerPrefs.GetString("savedLogin"));
            Until(() => SplashUI.s.tLobbyNicknames.text == "Ann\n");
            Assert.False(LoginPanel.s.gameObject.activeSelf);
            Assert.Equal("Ann", SplashUI.s.tNickname.text);
            Assert.Equal("Rank: 1", SplashUI.s.tRank.text);
        }

        [Fact]
        public void FLOW_4_WrongPasswordIsRefused()
        {
            Account("ann", "Ann");
            Connected();
            LogIn("ann", "wrong");
            Assert.False(phpLogin.logged);
            Assert.Equal("PROBLEM!\nYour Login or Password is wrong!", Info);
        }

        [Fact]
        public void FLOW_5_NewAccountStartsASessionThatCanSaveXp()
        {
            Connected();
            LogIn("bob", "secret", "Bobby");
            Assert.Equal("bob", Game.login);
            Assert.Equal("Bobby", PlayerPrefs.GetString("nickname"));
            Assert.NotEmpty(phpLogin.scoreKey);
            Until(() => SplashUI.s.tLobbyNicknames.text == "Bobby\n");
        }

        [Fact]
        public void FLOW_5_CancelledNewAccountThenLogInLogsIn()
        {
            Account("ann", "Ann");
            Connected();
            Click(LoginPanel.s.btnRegister);
            Click(LoginPanel.s.btnCancelNewAccount);
            LogIn("ann", "secret");
            Assert.True(phpLogin.logged, Info);
        }

        [Fact]
        public void FLOW_6_GuestPlaysOnItsIpAccount()
        {
            Connected();
            Click(LoginPanel.s.btnPlayAsGuest);
            Until(() => phpLogin.logged);
            Assert.Equal("127.0.0.1", phpLogin.loggedWithIP);
            Assert.Equal("127.0.0.1", Game.login);
            Assert.StartsWith("Guest ", phpLogin.formNickname);
            Assert.False(phpLogin.isGuest);
            Assert.NotEmpty(phpLogin.scoreKey);
        }

        [Fact]
        public void FLOW_7_LogOutEmptiesTheFormsAndShowsTheLogin()
        {
            Account("ann", "Ann");
            Connected();
            LogIn("ann", "secret");
            Until(() => SplashUI.s.bBack.gameObject.activeSelf);
            Click(SplashUI.s.bBack);
            Assert.False(phpLogin.logged);
            Assert.Equal(NetStatus.Offline, NetworkStatus.curStatus);
            Assert.Equal("", Game.login);
            Assert.Equal("", LoginPanel.s.inputPass.text);
            Assert.Equal("ann", LoginPanel.s.inputLogin.text);   // the saved login is offered again
            Assert.Equal("login", phpLogin.s.guiMode);
            EngineHost.Step();
            Assert.True(LoginPanel.s.gameObject.activeSelf);
        }
    }
}
