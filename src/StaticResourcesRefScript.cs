/*
 * Holds sprite references that other scripts read, such as avatar sprites.
 */
using UnityEngine;

public class StaticResourcesRefScript : MonoBehaviour
{
    public Sprite[] AvatarSprites;
    public Sprite[] ToolSprites;
    public Sprite UncheckRatioSprite;
    public Sprite CheckRatioSprite;

}
