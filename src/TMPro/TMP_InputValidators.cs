/*
 * Two TextMeshPro input validators each take the current text, the caret position and one typed
 * character, and return the character they accept or '\0' to reject it. The digit validator
 * appends digits. The phone validator builds the pattern "(555) 555-5555" from digits alone, adds
 * the brackets, space and dash itself, and moves the caret past what it wrote.
 */
using System;
using UnityEngine;
using TMPro;

namespace TMPro
{
    [Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {        
        /// <summary>
        /// Any digit is appended to the end of the text whatever pos is, and pos moves one forward.
        /// Any other character leaves text and pos as they are.
        /// </summary>
        public override char Validate(ref string text, ref int pos, char ch)
        {            
            if (ch >= '0' && ch <= '9')
            {                
                text += ch;
                pos += 1;
                return ch;
            }
            
            return '\0';
        }
    }

    [Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {        
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");
            if (ch < '0' || ch > '9')
                return '\0';            
                                    
            // Each pass sets pos, but text changes only on the pass where i equals the current
            // length, so the case for that length decides both the new text and the final pos.
            // Typing 5s into an empty text gives "(5" at pos 2, "(55" at 3, "(555) " at 6, then 7
            // and 8, "(555) 555-" at 10, then 11, 12, 13 and 14 at "(555) 555-5555".
            int len = text.Length;
            for (int i = 0; i < len + 1; i++)
            {
                switch (i)
                {
                    case 0:
                        if (i == len) text = "(" + ch;
                        pos = 2;
                        break;
                    case 1:
                        if (i == len) text = text + ch;
                        pos = 2;
                        break;
                    case 2:
                        if (i == len) text = text + ch;
                        pos = 3;
                        break;
                    case 3:
                        if (i == len) text = text + ch + ") ";
                        pos = 6;
                        break;
                    // Cases 1, 4, 5 and 9 handle lengths that sequence skips, e.g. "(555" gets ")
                    // 5". With 14 or more characters no case matches, so text stays as it is, pos
                    // ends at 14 and ch is still returned.
                    case 4:
                        if (i == len) text = text + ") " + ch;
                        pos = 7;
                        break;
                    case 5:
                        if (i == len) text = text + " " + ch;
                        pos = 7;
                        break;
                    case 6:
                        if (i == len) text = text + ch;
                        pos = 7;
                        break;
                    case 7:
                        if (i == len) text = text + ch;
                        pos = 8;
                        break;
                    case 8:
                        if (i == len) text = text + ch + "-";
                        pos = 10;
                        break;
                    case 9:
                        if (i == len) text = text + "-" + ch;
                        pos = 11;
                        break;
                    case 10:
                        if (i == len) text = text + ch;
                        pos = 11;
                        break;
                    case 11:
                        if (i == len) text = text + ch;
                        pos = 12;
                        break;
                    case 12:
                        if (i == len) text = text + ch;
                        pos = 13;
                        break;
                    case 13:
                        if (i == len) text = text + ch;
                        pos = 14;
                        break;
                }
                                     
            }

            return ch;
        }
    }
        
}
