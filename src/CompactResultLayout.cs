/*
 * Sizes a result panel to its body text, stacks two buttons below the text and grows the panel to
 * fit. It redoes this layout whenever the text or the text's width changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed class CompactResultLayout : MonoBehaviour
    {
        private Text body;
        private RectTransform firstButton;
        private RectTransform secondButton;
        private RectTransform panel;
        private string lastText;
        private float lastWidth;

        public void Initialize(Text resultBody, RectTransform primary, RectTransform secondary)
        {
            body = resultBody;
            firstButton = primary;
            secondButton = secondary;
            panel = (RectTransform)transform;
            Refresh();
        }

        private void LateUpdate()
        {
            if (body != null && (lastText != body.text || lastWidth != body.rectTransform.rect.width))
                Refresh();
        }

        private void Refresh()
        {
            lastText = body.text;
            lastWidth = body.rectTransform.rect.width;
            // The text area is at least 92 units tall. A preferred height of 130.4 rounds up to
            // 131, which puts the first button's top at 24 + 88 + 131 + 20 = 263 and the second
            // button at 335.
            float textHeight = Mathf.Max(92f, Mathf.Ceil(body.preferredHeight));
            body.rectTransform.sizeDelta = new Vector2(520f, textHeight);
            float firstButtonTop = 24f + 88f + textHeight + 20f;
            firstButton.anchoredPosition = new Vector2(40f, -firstButtonTop);
            secondButton.anchoredPosition = new Vector2(40f, -(firstButtonTop + 72f));
            panel.sizeDelta = new Vector2(600f, firstButtonTop + 72f + secondButton.rect.height + 26f);
        }
    }
}
