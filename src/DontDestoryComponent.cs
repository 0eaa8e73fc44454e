/*
 * Makes its GameObject survive scene loads, starting from the moment Start first runs.
 */
using UnityEngine;

public class DontDestoryComponent : MonoBehaviour
{
    void Start()
    {
        DontDestroyOnLoad(gameObject);
    }
}
