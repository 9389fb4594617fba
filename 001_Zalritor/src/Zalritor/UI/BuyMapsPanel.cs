using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor.UI
{
    /// <summary>
    /// This panel shows purchaseable "farms" that a player may play on.
    /// </summary>
    public class BuyMapsPanel : MonoBehaviour
    {
        public Text playerBucksTxt;
        public Text playerNetWorthTxt;
        public GameObject purchasedPanel;
        // the scene to load when chosing a map
        public string mapSceneName = "Farm";
        public string purchaseCommodityName = "Acre";
        public static BuyMapsPanel s;

        void Start() {
            s = this;
            updateBucks();
        }
        
        ///<summary> Updates bucks UI of S.Bucks & net worth. </summary>
        public void updateBucks() {
            playerBucksTxt.text = "You have $" + ClientData.s.Bucks.Commas();
            playerNetWorthTxt.text = "_Net Worth_\n$" + ClientData.s.netWorth.Commas();
        }

        ///<summary> Purcahse and purchaseCommodityName for S.Bucks. If success, Load MapSceneName after coobrutine. </summary>
        public void purchase(int price, int amount) {
            ClientData.s.Bucks -= price;
            ClientData.s.ownMap(amount);
            StartCoroutine( showPurchaseAndLoadScene(amount) );
        }

        System.Collections.IEnumerator showPurchaseAndLoadScene(int amount){
            showPurchased(amount);
            yield return new WaitForSeconds(1.0f);
            LoadScene.s.loadSceneName(mapSceneName);
        }

        public void showPurchased(int amount) {
            purchasedPanel.SetActive(true);
            purchasedPanel.GetComponentInChildren<Text>().text = "You Purchased\n" + amount.ToString() + " " + purchaseCommodityName + "s!";
            hide();
        }

        public void hide() {
            transform.HideChildren();
        }
    }
}
