/*
 * Shows a friend's avatar on the map: Load sets the download URL, enables the downloader and
 * lowers both sprites' sorting order by order.
 */
using UnityEngine;

public class MapFriend : MonoBehaviour {

    [SerializeField]
    private DownloadSpriteFromTexture avatar;

    [SerializeField]
    private SpriteRenderer avatarSprite;
    [SerializeField]
    private SpriteRenderer borderSprite;

    public void Load(FriendData data, int order){
        avatar.url = data.AvatarUrl;
        avatar.enabled = true;
        // Each call subtracts again, so repeated Load calls keep lowering the order.
        avatarSprite.sortingOrder -= order;
        borderSprite.sortingOrder -= order;
    }
    
}
