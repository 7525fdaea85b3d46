using UnityEngine;
using UnityEngine.UI;

public class CountDownDisplay : MonoBehaviour
{
    public Text text;
    public PregameLobbyScript timeHolder;
    public CountDown cd;



    // Update is called once per frame
    void Update()
    {
        // Once the time drops below 10 the text turns red and nothing sets it back.
        if (cd.Time < 10)
        {
            text.color = Color.red;
        }
        // "F2" prints two decimals, so 9.5 shows as "9.50s".
        text.text = cd.Time.ToString("F2") + "s";
    }
}
