/*
 * Exposes the serialized invite button of an orientable view part through a read-only property.
 */
using UnityEngine;

public class TabFriendsOrientablePartView : MonoBehaviour
{
    [SerializeField] private GameObject inviteBtn;

    public GameObject InviteBtn
    {
        get { return inviteBtn; }
    }
}
