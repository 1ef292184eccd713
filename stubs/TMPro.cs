// Stand-in for TextMesh Pro's base types: a label that holds its text, and the validator base that
// TMP_InputField calls for each typed character.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public abstract class TMP_InputValidator
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
