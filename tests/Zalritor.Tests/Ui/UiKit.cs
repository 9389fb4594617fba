// UI fixture: the objects a lobby, garage or map scene holds for the UI scripts (camera, GameData, Game, EventSystem),
// built inside a registered scene so they wake as a loaded scene does.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zalritor.Tests.Ui
{
    static class K
    {
        /// <summary>
        /// Returns the T already on g if there is one, otherwise adds it, then runs set on it.
        /// Calling it twice for the same type configures one component instead of adding a second.
        /// </summary>
        public static T Add<T>(this GameObject g, Action<T> set = null) where T : Component
        {
            var c = g.GetComponent<T>() ?? g.AddComponent<T>();
            set?.Invoke(c);
            return c;
        }
        // A script the game declares internal, by type name.
        public static Component Add(this GameObject g, string type) => g.AddComponent(typeof(Game).Assembly.GetTypes().First(t => t.Name == type));
        /// <summary>
        /// worldPositionStays is false, so the new object keeps a zero local position under its
        /// parent. Passing active false leaves it inactive until the caller turns it on.
        /// </summary>
        public static GameObject Go(string name, GameObject parent = null, bool active = true)
        {
            var g = new GameObject(name);
            if (parent != null) g.transform.SetParent(parent.transform, false);
            g.SetActive(active);
            return g;
        }
        /// <summary>
        /// Passing a Type instead of an instance reads or writes a static field, with a null
        /// target. Set returns its receiver so calls can chain.
        /// </summary>
        public static T Set<T>(this T o, string field, object v) { Field(o is Type t ? t : o.GetType(), field).SetValue(o is Type ? null : o, v); return o; }
        public static object Get(this object o, string field) => Field(o is Type t ? t : o.GetType(), field).GetValue(o is Type ? null : o);
        /// <summary>
        /// Takes the first method, public or not, static or instance, whose name and parameter
        /// count match. Overloads that differ only in parameter types are not told apart, and no
        /// match throws InvalidOperationException.
        /// </summary>
        public static object Call(this object o, string method, params object[] args) =>
            (o is Type t ? t : o.GetType()).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(o is Type ? null : o, args);
        public static Type T(string name) => typeof(Game).Assembly.GetTypes().First(t => t.Name == name);
        static FieldInfo Field(Type t, string name)
        {
            // DeclaredOnly together with the walk up BaseType finds private fields declared on
            // base classes, which GetField on the derived type alone does not return. The nearest
            // declaration wins.
            for (; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(name);
        }
        // Missing art: a renderer with a blank material.
        public static MeshRenderer Art(this GameObject g) => g.Add<MeshRenderer>(r => r.sharedMaterial = new Material(new Shader()));
        public static Text Txt(GameObject parent, string name, string text = "") => Go(name, parent).Add<Text>(t => t.text = text);
        public static Button Btn(GameObject parent, string name, string label = "")
        {
            var g = Go(name, parent);
            var b = g.Add<Button>();
            b.image = g.Add<Image>();
            Txt(g, "Text", label);
            return b;
        }
        /// <summary>
        /// Fails the test with every captured log line that contains Exception, one per line. An
        /// empty join means none were logged.
        /// </summary>
        public static void NoErrors() { var e = string.Join("\n", EngineHost.Logs.FindAll(l => l.Contains("Exception"))); if (e != "") Xunit.Assert.Fail(e); }

        /// <summary>
        /// Reassigned by every Scene call and read by the scene builder when the scene loads.
        /// </summary>
        public static LobbySettings Lobby;

        // Loads scene `name` holding camera, GameData (settings), Game and an EventSystem, then what `build` adds.
        public static GameSettings Scene(string name, Action<GameSettings> settings = null, Action build = null, bool playLevel = false)
        {
            Lobby = ScriptableObject.CreateInstance<LobbySettings>();
            // Created once per call, outside the builder, so the returned object is the same one
            // GameData receives and later edits reach the scene. The settings callback runs before
            // the scene is registered.
            var s = ScriptableObject.CreateInstance<GameSettings>();
            s.title = "Zalritor";
            s.maps = new[] { ScriptableObject.CreateInstance<MapInfo>() };
            settings?.Invoke(s);
            EngineHost.RegisterScene(name, () =>
            {
                var cam = Go("Main Camera");
                cam.tag = "MainCamera";
                cam.Add<Camera>();
                var info = Go("infoTxt", cam); info.Art(); info.Add<TextMesh>();
                Go("GameData").Add<GameData>(d => { d.settings = s; d.lobbySettings = Lobby; d.choices = new Choices(); });
                Go("Game").Add<Game>(g => g.isPlayLevel = playLevel);
                Go("EventSystem").Add<EventSystem>();
                build?.Invoke();
            });
            // The builder runs on load, and one EngineHost.Step is taken before the settings are
            // returned.
            UnityEngine.SceneManagement.SceneManager.LoadScene(name);
            EngineHost.Step();
            return s;
        }
    }
}
