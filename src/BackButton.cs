/*
 * A back key press clicks this object's Button and reports the key as handled.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackButton : MonoBehaviour, IPressedBackKey
{
    public bool OnPressedBackKey()
    {
        Button button = GetComponent<Button>();
        button.onClick.Invoke();

        return true;
    }
}
