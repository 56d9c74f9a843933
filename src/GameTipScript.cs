/*
 * Resizes a tip's background to fit its text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTipScript : MonoBehaviour
{
    [SerializeField]
    private Text GameTipText;
    [SerializeField]
    private Image ImageBG;
    private RectTransform TransformBG;
    private RectTransform TransformText;
    // Start is called before the first frame update
    void Start()
    {
        TransformBG = ImageBG.gameObject.GetComponent<RectTransform>();
        TransformText = GameTipText.gameObject.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        // Width is the text width plus 300 and height is fixed at 76; for example, text 200 wide
        // gives a 500 x 76 background. Start must have run first to fetch both RectTransforms.
        Vector2 size = TransformText.rect.size;
        size.x += 300;
        size.y = 76;

        TransformBG.sizeDelta = size;
    }

    public void SetText(string text)
    {
        GameTipText.text = text;
    }
}
