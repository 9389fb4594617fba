    /*
     * Offers an XP reward for watching an ad when the player returns after a long enough absence.
     * After login, checkOffer compares the time since the last login with rewardIntervalHrs. If
     * that is long enough, qualifyLogin fills in the offer texts, shows the button and routes the
     * ad's completion and failure events to handleReward. A completed ad saves the higher XP
     * through Game, and handleXpSaved then refreshes the splash UI. The static loginIsQualified
     * flag stays true from qualification until the reward is granted.
     */
    using Zalritor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace Zalritor
{
    public class DailyEarnXP : MonoBehaviour
    {
        public float rewardIntervalHrs = 4;
        public bool editorOverride = true;
        public static bool loginIsQualified;
        public Text offerDescriptionText;
        public Button openBtn;
        public Button confirmBtn;
        public GameObject offerRewardPanel;
        Text earnTxt;
        int earnXP;

        void Start()
        {
            openBtn.gameObject.SetActive(false);
            phpLogin.s.OnBecameLogged.AddListener(checkOffer);
        }

        void checkOffer()
        {
            if (openBtn == null)
                return;

            // timeSinceLastLogin is divided by 3600, so it is read as seconds: 18000 gives 5
            // hours, which passes the default 4.
            float hoursSinceLogin = phpLogin.s.playerLoginData.timeSinceLastLogin / 60f / 60f;

            if (hoursSinceLogin > rewardIntervalHrs)
            {
                qualifyLogin();
            }
        }

        void qualifyLogin()
        {
            if (openBtn == null)
                return;

            loginIsQualified = true;
            earnTxt = openBtn.GetComponentInChildren<Text>(true);
            // The reward grows with level: at level 20 it is 5000 + 20 * 75 = 6500 XP.
            earnXP = 5000 + phpLogin.curLevel * 75;
            earnTxt.text = "EARN " + earnXP.Commas() + " XP";
            offerDescriptionText.text = "Watch an Ad for " + earnXP.Commas() + " XP?";
            openBtn.gameObject.SetActive(true);

            // Clearing first stops a repeated qualification from stacking handlers; it also drops
            // any other runtime listener on these events.
            RewardAd.s.OnAdCompleted.RemoveAllListeners();
            RewardAd.s.OnAdCompleted.AddListener(() => { handleReward(true); });

            RewardAd.s.OnAdFailed.RemoveAllListeners();
            RewardAd.s.OnAdFailed.AddListener(() => { handleReward(false); });
        }

        void handleReward(bool succeeded)
        {
            if (succeeded)
            {
                loginIsQualified = false;
                print("handleReward : Give player XP: " + earnXP);
                Game.s.updateAndSaveClientXP(phpLogin.curXP + earnXP, handleXpSaved);
                openBtn.gameObject.SetActive(false);
            }
            else
            {
                print("RewardAd Failed!");
            }

            offerRewardPanel.SetActive(false);
        }

        void handleXpSaved()
        {
            SplashUI.s.updateUI();
        }

        public void test()
        {
        }
    }

}
