/*
 * Reads AppController.instance once on Start; Update and OnGUI are empty.
 */
using UnityEngine;

public class LoaderManager : MonoBehaviour
{
    private void Start()
    {
        AppController a = AppController.instance;
    }

    private void Update()
    {
    }

    private void OnGUI()
    {
    }
}
