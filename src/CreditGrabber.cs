/*
 * Shows one credit entry from a CreditsObject as the quoted asset name, then the artist, with the
 * URL on a second line; with no credits assigned, it disables its own object.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditGrabber : MonoBehaviour
{
    public CreditsObject credits;
    private string artist;
    private string assetName;
    private string URL;
    public Text text;


    void Awake()
    {
        if (credits == null)
        {
            gameObject.SetActive(false);
            return;
        }

        artist = credits.Artist;
        assetName = credits.AssetName;
        URL = credits.URL;

        text.text = "\"" + assetName + "\"" + " by " + artist + "\n" + URL;
    }

}
