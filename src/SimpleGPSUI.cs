using UnityEngine;

/// <summary>
/// The GPS dialog: one row per offered depot route (name and logo), the nearest fuel station and,
/// with a job, the job's destination; choosing a row routes there through the game manager.
/// </summary>
public class SimpleGPSUI : MonoBehaviour
{
    public UIButton[] Depots;
    public UILabel[] DepotNames;
    public UISprite[] DepotIcons;
    public GameObject JobRow;

    private IWManager.IWRouteData[] _routes;

    public void Show(Job job, IWManager.IWRouteData[] routes, string[] names, string[] icons)
    {
        _routes = routes;
        JobRow.SetActive(job != null);
        for (int i = 0; i < Depots.Length; i++)
        {
            bool row = (routes != null) && (i < routes.Length);
            Depots[i].gameObject.SetActive(row);
            if (row)
            {
                DepotNames[i].text = (names != null && names[i] != null) ? names[i] : routes[i].key;
                DepotIcons[i].spriteName = (icons != null && icons[i] != null) ? icons[i] : "Empty";
            }
        }
        gameObject.SetActive(true);
    }

    public void OnDepot()
    {
        int i = System.Array.IndexOf(Depots, UIButton.current);
        gameObject.SetActive(false);
        if (i >= 0 && _routes != null && i < _routes.Length)
        {
            Manager().OnNavigateToPU(_routes[i]);
        }
    }

    public void OnFuel()
    {
        gameObject.SetActive(false);
        Manager().OnNavigateToFuel();
    }

    public void OnJob()
    {
        gameObject.SetActive(false);
        Manager().OnNavigateToJob();
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }

    private static CTSGameManager Manager()
    {
        return GameManager.Instance() as CTSGameManager;
    }
}
