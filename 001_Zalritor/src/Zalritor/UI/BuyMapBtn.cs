/*
 * A map-size button that shows the size and price and either buys the map or opens it. Its state
 * is recomputed on each enable and after a purchase. A zero price counts as owned, and the button
 * is clickable when the map is owned or affordable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor.UI
{
    /// <summary>
    /// A button within the BuyMapPanel for a purchaseable map.
    /// </summary>
    public class BuyMapBtn : MonoBehaviour
    {
        public string sizeDesc = "Acres";
        private Text priceTxt;
        public int size = 0;
        public int price = 0;

        private bool isOwned;
        private bool canAfford;

        Button btn;

        private void OnEnable() {
            if(!btn){
                btn = GetComponent<Button>();
                btn.onClick.AddListener( () => { doClick(); } );
            }

            updateBtn();
        }

        private void updateBtn() {
            if(price == 0) { isOwned = true; }
            else { isOwned = ClientData.s.isOwned(size); }
            priceTxt = transform.GetChild(0).GetComponent<Text>();
            canAfford = price <= ClientData.s.Bucks;
            btn.interactable = canAfford || isOwned;
            GetComponent<ButtonTextPointer>().disabledClr = (btn.interactable)? Color.grey : Color.red;

            var priceCommas = "$" + price.Commas();
            if(isOwned){ priceCommas = ""; }

            priceTxt.text = size.ToString() + " " + sizeDesc + "\n" + priceCommas;
        }


        public void doClick() {
            // The chosen map index is the size divided by 5, so a 20-acre button selects map 4.
            ClientData.s.chooseMap(size / 5);

            //if this map land is Bucks purchasable and it is not owned
            if(!isOwned && canAfford){ 
                // After a purchase the panel loads the map scene itself after a short delay; an
                // owned map is opened directly below.
                BuyMapsPanel.s.purchase(price, size); 
                updateBtn();
                return;
            }
            BuyMapsPanel.s.hide();
            LoadScene.s.loadSceneName(BuyMapsPanel.s.mapSceneName);
        }

    }
}
