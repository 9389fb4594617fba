// MISC-14..15: UI pointer feedback and Tab focus navigation.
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
            var txt = M.Go("label", true, btn.transform).AddComponent<Text>(); txt.color = Color.red;
            btn.AddComponent<Zalritor.ButtonHover>(); btn.AddComponent<Zalritor.PointerEventsController>();
            btn.SetActive(true);
            var elsewhere = M.Go("elsewhere"); elsewhere.AddComponent<Button>();
            var pulse = M.Go("pulse", false); var img = pulse.AddComponent<Image>(); img.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            pulse.AddComponent<PulseImageColor>(); pulse.SetActive(true);
            EngineHost.Step();
            EngineHost.Click(btn);
            Assert.Equal(Color.red, txt.color);   // the click puts the hover look off again
            Assert.True(Zalritor.ButtonHover.isHovering);
            EngineHost.Click(elsewhere);
            Assert.False(Zalritor.ButtonHover.isHovering);
            btn.GetComponent<Zalritor.ButtonHover>().OnPointerEnter(null);
            Assert.Equal(Color.white, txt.color);
            new GameObject("c").AddComponent<Zalritor.Tools.ConfineCursor>().Confine();
            Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
            EngineHost.Step(10);
            Assert.InRange(img.color.r, 0.5f * 1.05f, 0.5f * 1.45f);
            Assert.Equal(img.color.r, img.color.a);
            M.NoErrors();
        }

        [Fact]
        public void MISC_15_TabMovesFocusDownUpAndWraps()
        {
            EngineHost.Reset();
            var es = M.Go("es"); es.AddComponent<EventSystem>(); es.AddComponent<InputNav>();
            var f = new InputField[3];
            for (int i = 0; i < 3; i++) { f[i] = M.Go("f" + i).AddComponent<InputField>(); f[i].transform.position = new Vector3(0, -50 * i, 0); }
            EngineHost.Step();
            var sys = EventSystem.current;
            sys.SetSelectedGameObject(f[0].gameObject);
            void Tab(bool shift) { EngineHost.SetKey(KeyCode.LeftShift, shift); EngineHost.SetKey(KeyCode.Tab, true); EngineHost.Step(); EngineHost.SetKey(KeyCode.Tab, false); EngineHost.Step(); }
            Tab(false); Assert.Equal(f[1].gameObject, sys.currentSelectedGameObject);
            Assert.True(f[1].isFocused);
            Tab(false); Tab(false); Assert.Equal(f[0].gameObject, sys.currentSelectedGameObject);
            Tab(true); Assert.Equal(f[2].gameObject, sys.currentSelectedGameObject);
            M.NoErrors();
        }
    }
}
