/*
 * Empty abstract MonoBehaviour that native ad components, such as FacebookNativeAd, inherit from.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractNativeAd : MonoBehaviour
{
}
