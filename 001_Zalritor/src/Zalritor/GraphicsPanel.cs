/*
 * Applies and persists graphics and input settings from a panel of toggle buttons and sliders.
 * Start builds one setter per child of each container, keyed by the child's name, and hooks clicks
 * and value changes to TogglePref and ChangeSliderPref. Once the optimizer signals it has started,
 * AfterStart pushes stored or default values through SetPref and SetSliderPref. These switch on
 * the name to change quality, terrain, water, camera and input settings, while the setter structs
 * write each value to PlayerPrefs and refresh a "Val" label. A persisted flag records whether the
 * player has ever changed a setting; until then toggles read as on and sliders keep their scene
 * values.
 */
using Zalritor.Core.Keys;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Rendering;
using System;

namespace Zalritor
{
  public class GraphicsPanel : MonoBehaviour
  {
    /// <summary>
    /// Static handle to the most recent instance, assigned in Awake.
    /// </summary>
    public static GraphicsPanel s;

    public GameObject panel;
    public Transform toggleBtnsContainer;
    public Transform slidersContainer;

    [Space(20)]
    public List<ToggleBtnSetter> toggleBtns = new List<ToggleBtnSetter>();
    public List<SliderSetter> sliderSetters = new List<SliderSetter>();

    [System.NonSerialized] public UnityEvent OnClose = new UnityEvent();

    [HeaderAttribute("Sliders")]
    public const string sliderName_SteerSensitivity = "Steer Sensitivity";
    public const string sliderName_MaxFramerate = "Max Framerate";

    public Button btnContinue;

    /// <summary>
    /// True once the player has changed any setting, in this session or an earlier one through the
    /// "UsedGraphicsPanel" pref. While false, every GetPref overload ignores stored values.
    /// </summary>
    [System.NonSerialized] public bool clientHasUsedGraphicsPanel;

    Optimizer optimizer;

    ReflectionProbe[] refProbes;

    /// <summary>
    /// Holds "true" for maps without a trees option, so SetPref's hidden-button branch always draws
    /// trees on them.
    /// </summary>
    string roomOptionTreesEnabled;

    string sceneName;

    void Awake()
    {
      s = this;

      sceneName = SceneManager.GetActiveScene().name;
      // Only maps whose info allows a trees option read the room setting stored under this scene's
      // key.
      if (GameData.s.getMapInfo(sceneName).hasTreesOption)
      {
        roomOptionTreesEnabled = PlayerPrefs.GetString(PlayerPrefsKeys.RoomOptionTreesEnabled(sceneName));
      }
      else
      {
        // some maps dont have tress, dont maniplate them when we load.
        roomOptionTreesEnabled = "true";
      }

      // The continue button does nothing but raise OnClose, leaving closing to the listeners.
      btnContinue.onClick.AddListener(() => {
        OnClose.Invoke();
      });
    }

    void Start()
    {
      this.optimizer = Optimizer.s;

      refProbes = FindObjectsOfType<ReflectionProbe>();

      // The flag is read here, before AfterStart runs, so AfterStart knows whether stored prefs
      // exist.
      if(PlayerPrefs.GetInt("UsedGraphicsPanel") == 1)
      {
        DoClientUsedGraphicsPanel();
      }

      // Each child must carry a Button, and its GameObject name becomes the setting name that
      // SetPref switches on, for example "Shadows" or "VSync".
      foreach(Transform t in toggleBtnsContainer)
      {
        ToggleBtnSetter toggleBtn = default(ToggleBtnSetter);
        toggleBtn.btn = t.GetComponent<Button>();
        toggleBtn.name = toggleBtn.btn.name;

        toggleBtn.btn.onClick.AddListener(() => {
          this.TogglePref(toggleBtn);
        });

        toggleBtns.Add(toggleBtn);
      }

      foreach(Transform t in slidersContainer)
      {
        // The setter takes the container child's name, not the Slider's, so that child name must
        // match one of the slider constants.
        SliderSetter sliderSetter = new SliderSetter(t.GetComponentInChildren<Slider>(), t.name);
        sliderSetter.slider.onValueChanged.AddListener((float val) => {
          this.ChangeSliderPref(sliderSetter, val);
        });

        sliderSetters.Add(sliderSetter);
      }

      // these rely on the optimizer being started.
      optimizer.OnOptimizerStarted.AddListener(AfterStart);
    }

    void AfterStart()
    {
        // When graphics control is disabled on the pause menu, nothing is applied and the scene's
        // own settings stay in place.
        if(PauseMenuPanel.s.graphicsControlEnabled)
        {
          foreach(ToggleBtnSetter toggleBtn in toggleBtns)
          {
              // Both branches give true for a first-time player, so every toggle starts on. A
              // returning player gets each toggle's stored 1 or 0.
              SetPref(
                  toggleBtn,
                  clientHasUsedGraphicsPanel ? GetPref(toggleBtn) : true,
                  false);
          }
          foreach(SliderSetter sliderSetter in sliderSetters)
          {
              // A first-time player gets the slider's current scene value re-applied, which also
              // writes it to PlayerPrefs through the sliderVal setter.
              SetSliderPref(
                  sliderSetter,
                  GetPref(sliderSetter),
                  false);
          }
        }
    }

    void DoClientUsedGraphicsPanel()
    {
      clientHasUsedGraphicsPanel = true;
      PlayerPrefs.SetInt("UsedGraphicsPanel", 1);
    }

    void TogglePref(ToggleBtnSetter toggleBtn)
    {
        // Flips the current stored state; for a first-time player GetPref reads true, so the first
        // click turns a setting off.
        this.SetPref(toggleBtn, !GetPref(toggleBtn), true);
        if (!clientHasUsedGraphicsPanel)
        {
            DoClientUsedGraphicsPanel();
        }
    }

    void ChangeSliderPref(SliderSetter sliderSetter, float newVal)
    {
        SetSliderPref(sliderSetter, newVal, true);
        if (!clientHasUsedGraphicsPanel)
        {
            DoClientUsedGraphicsPanel();
        }
    }

    /// <summary>
    /// isFromUserClick does not change what this method does.
    /// </summary>
    void SetSliderPref(SliderSetter sliderSetter, float sliderVal, bool isFromUserClick)
    {
      sliderSetter.sliderVal = sliderVal;

      switch(sliderSetter.name)
      {
        case sliderName_MaxFramerate:
          // The framerate comes from the mapping in GetMaxFramerateFromSliderVal, not from the raw
          // slider value.
          Application.targetFrameRate = sliderSetter.GetMaxFramerateFromSliderVal();
          break;
        case sliderName_SteerSensitivity:
          InputManager.s.keyboardSteerSensitivity = sliderSetter.sliderVal;
          break;
      }
    }

    void SetPref(ToggleBtnSetter toggleBtn, bool toggle, bool isFromUserClick)
    {
      toggleBtn.isOn = toggle;

      switch(toggleBtn.name)
      {
        case "Shadows":
          // Off sets a shadow distance of 1 instead of 0; on takes the optimizer's sixth distance
          // entry and also switches to quality level 5.
          QualitySettings.shadowDistance = toggle ? optimizer.shadowDistances[5] : 1;
          if (toggle)
          {
              QualitySettings.SetQualityLevel(5);
          }
          break;

        case "Trees":
          // Skipped when the optimizer has no terrain.
          if(!optimizer.t) break;

          // A visible button lets the toggle decide. When it is hidden, the room's stored trees
          // option overrides it, and the toggle is used only for values other than "true" and
          // "false".
          if(toggleBtn.btn.gameObject.activeInHierarchy)
          {
              optimizer.t.drawTreesAndFoliage = toggle;
          }
          else
          {
              if(roomOptionTreesEnabled == "true" || roomOptionTreesEnabled.Length == 0) // not sure why the length would ever be 0..
              {
                  optimizer.t.drawTreesAndFoliage = true;
              }
              else if (roomOptionTreesEnabled == "false")
              {
                  optimizer.t.drawTreesAndFoliage = false;
              }
              else
              {
                  // i think we settled on true or false only...
                  optimizer.t.drawTreesAndFoliage = toggle;
              }
          }
          break;

        case "Details":
          if(!optimizer.t) break;
          // On restores the optimizer's maximum detail density, and off sets it to 0.
          optimizer.t.detailObjectDensity = toggle ? optimizer.maxDetailObjectDensity : 0;
          break;

        case "Reflections":
          optimizer.enableRefProbes(toggle);
          break;

        case "HD Water":
          // Advanced and simple water are kept opposite, and each is null-checked so a map may
          // have only one of them.
          if(optimizer.advancedWater != null)
          {
            optimizer.advancedWater.SetActive(toggle);
          }

          if(optimizer.simpleWater != null)
          {
            optimizer.simpleWater.SetActive(!toggle);
          }
          break;

        case "Ripples":
          // Maps whose camera has no LuxWater projector renderer skip this setting.
          if(!GameManager.s.cam.GetComponent<LuxWater.LuxWater_ProjectorRenderer>()) break;
          GameManager.s.cam.GetComponent<LuxWater.LuxWater_ProjectorRenderer>().enabled = toggle;
          break;

        case "VSync":
          QualitySettings.vSyncCount = toggle ? 1 : 0;
          // Only user clicks show a message, so AfterStart applies VSync without one.
          if(isFromUserClick) Game.s.inform("VSync " +
              (QualitySettings.vSyncCount == 1 ? $"On @ {Screen.currentResolution.refreshRate}fps" : "Off"));
          break;
      }
    }

    public bool GetPref(ToggleBtnSetter toggleBtn)
    {
          // Read as on unless the player has used the panel and the stored int is not 1; a missing
          // key reads as 0, which means off.
          return clientHasUsedGraphicsPanel == false || PlayerPrefs.GetInt(PlayerPrefsKeys.GraphicsPanel(toggleBtn.name)) == 1;
    }

    public float GetPref(SliderSetter sliderSetter)
    {
      // After first use this returns the stored float, which is 0 if the key is missing.
      return clientHasUsedGraphicsPanel ?
        PlayerPrefs.GetFloat(PlayerPrefsKeys.GraphicsPanel(sliderSetter.name)) :
        sliderSetter.sliderVal;
    }

    /// <summary>
    /// Same rule as the toggle overload, for callers that have only a setting name.
    /// </summary>
    public bool GetPref(string prefName)
    {
      return clientHasUsedGraphicsPanel == false || PlayerPrefs.GetInt(PlayerPrefsKeys.GraphicsPanel(prefName)) == 1;
    }

    /// <summary>
    /// Value type, so each copy holds its own _isOn.
    /// </summary>
    public struct ToggleBtnSetter
    {
      public Button btn;
      public string name;
      bool _isOn;
      public bool isOn {
        get => _isOn;

        set {
          // Every assignment writes the pref and updates the label, including those made by
          // AfterStart.
          _isOn = value;

          // set the pref
          PlayerPrefs.SetInt(PlayerPrefsKeys.GraphicsPanel(name), _isOn ? 1 : 0);

          // Expects a child named "Val" with a Text component under the button.
          btn.transform.Find("Val").GetComponent<Text>().text = _isOn ? "ON" : "OFF";
        }
      }
    }

    public struct SliderSetter
    {
      public Slider slider;
      public string name;

      public SliderSetter(Slider slider, string name) {
        this.slider = slider;
        this.name = name;
      }

      public float sliderVal {
        get => slider.value;

        set {
          // Unity's Slider clamps the value to its range and raises onValueChanged when the value
          // changes. The pref below stores the clamped value read back from the slider.
          slider.value = value;

          // set the pref
          PlayerPrefs.SetFloat(PlayerPrefsKeys.GraphicsPanel(name), slider.value);

          string readOutText = slider.value.ToString();

          // a little special stuff for the max fps...
          if (name == sliderName_MaxFramerate)
          {
            int outputMaxFramerate = GetMaxFramerateFromSliderVal();

            string maxFpsString = outputMaxFramerate.ToString();
            // 0 is the cap that GetMaxFramerateFromSliderVal returns at the top of the range, and
            // the label shows it as "Infinity".
            if (outputMaxFramerate == 0)
            {
              maxFpsString = "Infinity";
            }

            readOutText = maxFpsString;
          }

          slider.transform.Find("Val").GetComponent<Text>().text = readOutText;
        }
      }

      // this is kind of its own thing and does not return the slider value. we should use the set val.
      public int GetMaxFramerateFromSliderVal()
      {
        int minFps = 30;
        int maxFps = 145;
        int fpsrange = maxFps - minFps;

        // Maps the slider value linearly onto 30 to 145. A value of 0.2 gives 30 + round(115 ×
        // 0.2) = 53, and 1 gives 145, which the check below turns into 0.
        int outputMaxFramerate = minFps + Mathf.RoundToInt(fpsrange * this.sliderVal);

        if (outputMaxFramerate >= maxFps)
        {
          outputMaxFramerate = 0; // prob should not use magic numbers.
        }

        return outputMaxFramerate;
      }
    }
  }
}
