/*
 * On Awake, reads the names of all logged-in products from AuthorizationController, converts each
 * to StatisticsProduct, and sets the position and visibility of two logos. With exactly one
 * product, both logos are centered and only the one for that product is opaque. With any other
 * count, both are shown, one above the other.
 */
using Authorization;
using System.Linq;
using UnityEngine;

namespace CardsApp.Loading
{
    public class CardsLoading : MonoBehaviour
    {
        [SerializeField] LogoGUI cardsLogo;
        [SerializeField] LogoGUI logoTolkLogo;
        [SerializeField] LogoPositionsContainer logoPositionsContainer;
        [SerializeField] float timeAnimation = 0.5f;

        void Awake()
        {
            string[] loggedIn = AuthorizationController.Instance.AllLoggedInProducts;
            StatisticsProduct[] products = loggedIn.Select((product) => product.ToEnum<StatisticsProduct>()).ToArray();
            SetUpLogos(products);
        }

        void SetUpLogos(StatisticsProduct[] products)
        {
            // Any count other than one, including zero, counts as several, so with no logged-in
            // product both logos are still shown.
            bool hasSeveralProducts = products.Length != 1;
            SetLogoPositions(hasSeveralProducts);

            if (hasSeveralProducts)
            {
                cardsLogo.SetAlpha(1f);
                logoTolkLogo.SetAlpha(1f);
                return;
            }

            // A single logopedia product shows only the logoTolk logo; any other single product
            // shows only the cards logo.
            if (products.Any((product) => product == StatisticsProduct.logopedia))
            {
                logoTolkLogo.SetAlpha(1f);
                cardsLogo.SetAlpha(0f);
                return;
            }

            cardsLogo.SetAlpha(1f);
            logoTolkLogo.SetAlpha(0f);
        }

        void SetLogoPositions(bool hasSeveralProducts)
        {
            if (!hasSeveralProducts)
            {
                // Both logos sit on the same central point; the alpha set afterwards hides one, so
                // they never visibly overlap.
                logoTolkLogo.transform.localPosition = logoPositionsContainer.Central;
                cardsLogo.transform.localPosition = logoPositionsContainer.Central;
                return;
            }
            cardsLogo.transform.localPosition = logoPositionsContainer.Upper;
            logoTolkLogo.transform.localPosition = logoPositionsContainer.Lower;
        }
    }
}
