/*
 * Unity component whose public Clear method simply calls GMALogger.Clear; Start and Update are
 * empty.
 */
using UnityEngine;

public class ClearLog : MonoBehaviour {
    void Start ()
    {
        
    }

    void Update ()
    {
    
    }

    public void Clear()
    {
        GMALogger.Clear();
    }
}
