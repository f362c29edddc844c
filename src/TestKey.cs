/*
 * Displays in text the numeric KeyCode of a key pressed this frame.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class TestKey : MonoBehaviour
{
    public Text text;
    void Start ()
    {
		
	}
    void Update()
    {
        // Checks codes 0 to 299 only; if several go down together, the highest one shows.
        for(int i = 0; i < 300; i++)
        {
            if(Input.GetKeyDown((KeyCode)i))
            {
                text.text = i.ToString();
            }
        }
    }
}
