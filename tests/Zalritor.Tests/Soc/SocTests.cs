// SOC jobs: lobby web chat and moderation against the site stand-in (chat.php, reports, analyses kept in its data file),
// in-room chat, admin commands, report/analyze/block, name and status tags, the speed check, text clean-up.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalritor.Server;
using static Zalritor.Tests.Ui.K;
using Until = Zalritor.Tests.Cmb.CmbKit;

namespace Zalritor.Tests.Soc
{
    [Serializable] public class Row { public int id; public string msg; }

    public class SocTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "soc-" + Guid.NewGuid().ToString("N"));
        WebApplication app;
        string url;

        // The site with accounts (password "pw") and chat lines already posted by others.
        void Site(string chat = "")
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "site.json"), "{\"accounts\":{" +
                "\"mod\":{\"nickname\":\"Big Mod\",\"password\":\"pw\",\"moderator\":true}," +
                "\"ann\":{\"nickname\":\"Ann\",\"password\":\"pw\"},\"troll\":{\"nickname\":\"Troll\",\"password\":\"pw\"}}," +
                "\"chat\":[" + chat + "],\"nextMsgId\":2}");
            (app, url) = ServerHost.Start(0, dir);
            phpLogin.blockedLogins.Clear(); phpLogin.chatBanned = false; phpLogin.loggedWithIP = "";
        }
        JsonElement Data => JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "site.json"))).RootElement;

        public void Dispose()
        {
            typeof(phpLogin).Set("_logged", false);
            app?.StopAsync(new CancellationTokenSource(200).Token).Wait();
        }

        // ---- SOC-7 ----
        [Fact]
        public void SOC_7_CleanUpFiltersOnlyBadWordsAndNicknamesGetBrackets()
        {
            Assert.Equal("hey  ♥ k", "hey fuuuck".Clean("♥"));
            Assert.Equal("heyyy b", "heyyy <b>".Clean());
            Assert.Equal(">[[ ab ]]<", "ab".VisibleNickname());
            Assert.Equal(">[[ a b ]]<", "a   b".VisibleNickname());
            Assert.Equal("Joe", "<Jo,e~\"'>".CleanNickname());
            var rows = JsonHelper.FromJson<Row>(JsonHelper.ToJson(new[] { new Row { id = 7, msg = "hi" } }));
            Assert.Equal((7, "hi"), (rows.Single().id, rows.Single().msg));
        }

        // ---- SOC-1 ----
        static SuperChat Lobby(string host)
        {
            SuperChat chat = null;
            Scene("Lobby", s => s.host = host, () =>
            {
                Go("Login").Add<phpLogin>(p => p.enabled = false);   // logs in through the site; here the test plays its part
                Go("Splash").Add<SplashUI>(x => { x.enabled = false; x.tLobbyNicknames = Txt(x.gameObject, "nicks"); });
                var prefab = EngineHost.MakeAsset(() =>
                {
                    var row = Go("MsgBtn");
                    row.Add<Button>().image = row.Add<Image>();
                    Txt(row, "Msg");
                    GameObject opts = Go("options", row, false), admin = Go("admin", row, false);
                    row.Add<MsgBtn>(m =>
                    {
                        m.optionsPanel = opts; m.adminPanel = admin; m.blockBtn = Btn(opts, "block");
                        m.delBtn = Btn(admin, "delete"); m.kickBtn = Btn(admin, "kick"); m.banBtn = Btn(admin, "ban");
                        m.inputField = Go("text", row).Add<InputField>();
                    });
                    return row;
                });
                var panel = Go("chatPanel");
                chat = Go("SuperChat").Add<SuperChat>(c =>
                {
                    c.chatPanel = panel; c.msgBtnContainer = Go("content", panel); c.msgBtnPrefab = prefab;
                    c.scrollRect = panel.Add<ScrollRect>(); c.inputField = Go("input", panel).Add<InputField>();
                });
            });
            return chat;
        }

        static void LogIn(string login, string nick, int level)
        {
            phpLogin.formLogin = login; phpLogin.formPassword = "pw"; phpLogin.formNickname = nick; phpLogin.curLevel = level;
            phpLogin.splashUI = null;   // phpLogin.Login's tail after the site accepted the password (lobby screens aside)
            phpLogin.s.Call("becomeLogged");
            SuperChat.s.startAddLobbyPlayer();
        }

        static void Enter(InputField field, string text)
        {
            field.text = text;
            EngineHost.SetKey(KeyCode.Return, true); EngineHost.Step(); EngineHost.SetKey(KeyCode.Return, false); EngineHost.Step();
        }

        static void Click(MsgBtn row, Func<MsgBtn, Button> button)
        {
            EngineHost.Click(row.gameObject);
            Assert.True(EngineHost.Click(button(row).gameObject));
        }

        [Fact]
        public void SOC_1_LobbyChatPostsAndTheModeratorKicksBlocksAndDeletes()
        {
            EngineHost.Reset();
            Site("{\"id\":1,\"login\":\"troll\",\"nickname\":\"Troll\",\"ip\":\"\",\"msg\":\"[1] [Troll] junk\"}," +
                 "{\"id\":2,\"login\":\"ann\",\"nickname\":\"Ann\",\"ip\":\"\",\"msg\":\"[2] [Ann] hi\"}");
            var chat = Lobby(url);
            LogIn("mod", "Big Mod", 3);
            Until.Until(() => chat.isMod && chat.msgBtns.Count == 2 && SplashUI.s.tLobbyNicknames.text == "Big_Mod\n");
            Enter(chat.inputField, "hey ~ you");
            Until.Until(() => chat.msgBtns.Count == 3);
            MsgBtn troll = chat.msgBtns[0], ann = chat.msgBtns[1], mine = chat.msgBtns[2];
            EngineHost.Step();
            Assert.Equal("[3] [Big Mod] hey - you", mine.msgText);
            Assert.False(mine.kickBtn.gameObject.activeSelf);   // no kick or block of oneself
            Click(troll, r => r.kickBtn);
            Until.Until(() => !chat.msgBtns.Contains(troll));
            Click(ann, r => r.blockBtn);
            Until.Until(() => !chat.msgBtns.Contains(ann));
            Assert.Equal(new[] { "ann" }, phpLogin.blockedLogins);
            Click(mine, r => r.delBtn);
            Until.Until(() => chat.msgBtns.Count == 0);
            var d = Data;
            Assert.Equal(new[] { "[2] [Ann] hi" }, d.GetProperty("chat").EnumerateArray().Select(c => c.GetProperty("msg").GetString()));
            Assert.True(d.GetProperty("accounts").GetProperty("troll").GetProperty("chatBannedUntil").GetInt64() > 0);
            Assert.Equal("ann", d.GetProperty("accounts").GetProperty("mod").GetProperty("blocked")[0].GetString());
            NoErrors();
        }
    }
}
