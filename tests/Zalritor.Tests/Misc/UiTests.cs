// MISC-14..15: UI pointer feedback and Tab focus navigation; SOC-5's info-tag stack and status bar; FLOW-12's garage Go button.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Zalritor.Tests.Misc
{
    public class UiTests
    {
        [Fact]
        public void MISC_14_PointerFeedbackConfineAndPulse()
        {
            EngineHost.Reset();
            var btn = M.Go("btn", false); btn.AddComponent<Button>();
            // The label starts red. The hover look turns it white, and the click puts it back to
            // red.
            var txt = M.Go("label", true, btn.transform).AddComponent<Text>(); txt.color = Color.red;
            btn.AddComponent<Zalritor.ButtonHover>(); btn.AddComponent<Zalritor.PointerEventsController>();
            btn.SetActive(true);
            var elsewhere = M.Go("elsewhere"); elsewhere.AddComponent<Button>();
            // Half-grey at alpha 0.5 is the base that the pulse varies. Red and alpha start equal.
            var pulse = M.Go("pulse", false); var img = pulse.AddComponent<Image>(); img.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            pulse.AddComponent<PulseImageColor>(); pulse.SetActive(true);
            EngineHost.Step();
            EngineHost.Click(btn);
            Assert.Equal(Color.red, txt.color);   // the click puts the hover look off again
            // isHovering is static, so a click on any other button clears it for all ButtonHover
            // instances.
            Assert.True(Zalritor.ButtonHover.isHovering);
            EngineHost.Click(elsewhere);
            Assert.False(Zalritor.ButtonHover.isHovering);
            // OnPointerEnter accepts a null event data and still turns the label white.
            btn.GetComponent<Zalritor.ButtonHover>().OnPointerEnter(null);
            Assert.Equal(Color.white, txt.color);
            new GameObject("c").AddComponent<Zalritor.Tools.ConfineCursor>().Confine();
            Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
            EngineHost.Step(10);
            // After ten steps the red channel is expected between 1.05 and 1.45 times its start of
            // 0.5. Alpha is expected to move in step with red.
            Assert.InRange(img.color.r, 0.5f * 1.05f, 0.5f * 1.45f);
            Assert.Equal(img.color.r, img.color.a);
            M.NoErrors();
        }

        [Fact]
        public void MISC_15_TabMovesFocusDownUpAndWraps()
        {
            EngineHost.Reset();
            // InputNav sits on the same object as the EventSystem that it moves the focus in.
            var es = M.Go("es"); es.AddComponent<EventSystem>(); es.AddComponent<InputNav>();
            var f = new InputField[3];
            // The fields are stacked at y 0, -50 and -100, so f0 is at the top and "down" runs f0
            // to f1 to f2.
            for (int i = 0; i < 3; i++) { f[i] = M.Go("f" + i).AddComponent<InputField>(); f[i].transform.position = new Vector3(0, -50 * i, 0); }
            EngineHost.Step();
            var sys = EventSystem.current;
            sys.SetSelectedGameObject(f[0].gameObject);
            // Each Tab press and release spans two steps, so every call gives exactly one
            // key-down, with Shift held or released as asked.
            void Tab(bool shift) { EngineHost.SetKey(KeyCode.LeftShift, shift); EngineHost.SetKey(KeyCode.Tab, true); EngineHost.Step(); EngineHost.SetKey(KeyCode.Tab, false); EngineHost.Step(); }
            Tab(false); Assert.Equal(f[1].gameObject, sys.currentSelectedGameObject);
            Assert.True(f[1].isFocused);
            // Two presses from f1 go to f2 and then wrap past the bottom back to f0.
            Tab(false); Tab(false); Assert.Equal(f[0].gameObject, sys.currentSelectedGameObject);
            // Shift+Tab from f0 wraps upward to the last field, f2.
            Tab(true); Assert.Equal(f[2].gameObject, sys.currentSelectedGameObject);
            M.NoErrors();
        }

        [Fact]
        public void SOC_5_InfoTagsStackPerTeamAndStatusBarTracksItsObject()
        {
            EngineHost.Reset();
            // Each row prefab has a RectTransform and a Text, which Rows below reads.
            GameObject Fab(string n) => EngineHost.MakeAsset(() => { var g = new GameObject(n); g.AddComponent<RectTransform>(); g.AddComponent<Text>(); return g; });
            var tags = M.Go("tags", false).AddComponent<InfotagsDynamic>();
            tags.panelRedTeam = M.Go("red").transform; tags.panelBlueTeam = M.Go("blue").transform;
            tags.playerInfoTxtObjRed = Fab("r"); tags.playerInfoTxtObjBlue = Fab("b");
            tags.gameObject.SetActive(true);
            EngineHost.Step();   // Start: 2 red and 8 blue rows, the first blue one removed and the rest moved up
            // Row r's top edge is 20 pixels below the screen top plus 40 per row. For example, row
            // 1 is at Screen.height - 60.
            float Top(int row) => Screen.height - 20 - row * 40;
            // The offsetMax values are rounded to whole numbers so small float error does not fail
            // the exact comparison.
            Vector2[] Rows(Transform panel) => panel.GetComponentsInChildren<Text>().Select(t => t.rectTransform.offsetMax).Select(v => new Vector2(System.MathF.Round(v.x), System.MathF.Round(v.y))).ToArray();
            // Red rows sit at x = 50 and blue rows at x = -50. Both start from row 1, not row 0.
            Assert.Equal(new[] { new Vector2(50, Top(1)), new Vector2(50, Top(2)) }, Rows(tags.panelRedTeam));
            // Seven blue rows remain, in rows 1 to 7, after the first of the eight is removed.
            Assert.Equal(Enumerable.Range(1, 7).Select(r => new Vector2(-50, Top(r))), Rows(tags.panelBlueTeam));

            var cam = M.Go("cam"); cam.tag = "MainCamera"; cam.AddComponent<Camera>();
            var car = M.Go("car"); car.transform.position = new Vector3(0, 0, 100);
            // The bar is a child of a car 100 units in front of the camera, and it is lifted by
            // offsetY 2.
            var bar = M.Go("bar", false, car.transform).AddComponent<StatusBarObj>(); bar.offsetY = 2;
            bar.gameObject.SetActive(true);
            EngineHost.Step();
            // The expected height of 2.04 is slightly above the offsetY of 2.
            Assert.True((bar.transform.position - new Vector3(0, 2.04f, 100)).magnitude < 1e-3f, bar.transform.position.ToString());
            // The expected world scale is (6, 9, 6).
            Assert.True((bar.transform.localScale - new Vector3(6, 9, 6)).magnitude < 1e-3f);
            Assert.True(bar.transform.forward.z > 0.99f);   // turned away from the camera
            M.NoErrors();
        }
    }
}
