/*
 * Lets a window enable or disable all of a button set's colliders.
 */
using UnityEngine;

public abstract class SocialFriendsButtonsBaseController : MonoBehaviour
{
    public abstract void SetButtonsCollidersEnabled(bool value);
}
