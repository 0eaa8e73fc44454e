/*
 * Gathers status text in the static outText and echoes each piece to the Unity console.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    public static string outText = "0";
    float deltaTime = 0.0f;

    void Update()
    {
        // Exponential moving average: with deltaTime at 0.02 and a 0.03 s frame, it becomes 0.021.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
    }

    public static void SetText(string text)
    {
        Debug.Log("Unity.FPSDisplay: " + text);
        outText = outText + "              " + text;
        outText = outText + "\n";
    }
}
