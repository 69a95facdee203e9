/*
 * Reveals a message one character at a time on a UI Text or, if there is none, on a TextMesh on
 * the same object, playing a sound effect every charNumber characters. begin resets the target,
 * picks font and line spacing by language, and restarts the TypeText coroutine. stop halts the
 * coroutine, and displayFull shows the whole message at once. onFinishCB runs when typing
 * completes or when displayFull is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Show the string letter by letter - support 2 modes (UI and 3D world)
/// </summary>
public class TextTyper : MonoBehaviour
{
   public const float DEFAULT_LETTER_INTERVAL = 0.03f;

   public Utils.MyCallback onFinishCB = null;

   public bool bSeperatedByChar = false; // ex: akak k -> au, ka, m
   public bool bSpeedUp = false;        // jump 3 chars into this interation - if it's an english causal - not apply to asia languages

   private string message;
   private float letterPause = DEFAULT_LETTER_INTERVAL;
   /// <summary>
   /// Sound is played on characters 0, charNumber, 2 times charNumber and so on; with 3 on English
   /// text, a 10-character message beeps on characters 0, 3, 6 and 9.
   /// </summary>
   private int charNumber = 1;
   // display duration = total length * letterPause

   // UI mode
   private Text textComp;
   public float maxWidth = -1;  // fixed width - expanded base on this width
   public float maxHeight = -1;   // fixed height - expanded base on this height
   /// <summary>
   /// Height added per new line: the font size in UI mode, the renderer's bounds height in 3D mode.
   /// </summary>
   private float lineH = 1;

   // 3D mode
   private TextMesh textMeshComp;
   private Renderer tRenderer;
   private AutoWrapTextMesh awt;

   // Sound
   public string soundEffectName = "beep";

   private IEnumerator currCoroutine;

   void Start()
   {
   }

   public void begin(string msg, float aLetterPause = DEFAULT_LETTER_INTERVAL)
   {
      message = msg;
      letterPause = aLetterPause;

      charNumber = 1;
      if (bSpeedUp)
      {
         charNumber = GameManager.isEnglish() ? 3 : 1;
      }

      // check UI mode
      textComp = GetComponent<Text>();
      if (textComp != null)
      {
         lineH = textComp.fontSize;

         textComp.text = string.Empty;

         RectTransform tBox = GetComponent<RectTransform>();
         Vector3 tPos = tBox.localPosition;
         tPos.y = 0;
         tBox.SetLeftTopPosition(tPos);

         if (GameManager.isAsiaLanguage())
         {
            textComp.font = Utils.getFontAsia();
            textComp.lineSpacing = 0.88f;
         }
         else
         {
            textComp.font = Utils.getFontDefault();
            textComp.lineSpacing = 1;
         }
      }
      else
      {
         // check 3D mode
         textMeshComp = GetComponent<TextMesh>();
         if (textMeshComp != null)
            textMeshComp.text = string.Empty;
         // Wrapping is set up only for a TextMesh with a positive maxWidth; the auto-wrap
         // component copies bSeperatedByChar.
         if (textMeshComp != null && maxWidth > 0)
         {
            tRenderer = GetComponent<Renderer>();
            lineH = tRenderer.bounds.size.y;

            // create auto wrap instance
            awt = textMeshComp.gameObject.AddComponent<AutoWrapTextMesh>();
            awt.bSeperatedByChar = bSeperatedByChar;

            textMeshComp.text = string.Empty;
         }
      }

      // With neither component found, nothing is typed and onFinishCB is never called.
      if (textComp != null || textMeshComp != null)
      {
         // Stopping the previous run first keeps two coroutines from appending to the same text.
         if (currCoroutine != null)
            StopCoroutine(currCoroutine);

         currCoroutine = TypeText();
         StartCoroutine(currCoroutine);
      }
   }

   IEnumerator TypeText()
   {
      int charCount = 0;

      // Both branches type character by character; only this one grows the UI rect as lines are
      // added.
      if (bSeperatedByChar)
      {
         {
            char[] chars = message.ToCharArray();

            int lineCount = 1;
            foreach (char c in chars)
            {
               if (textComp != null)
                  textComp.text += c;
               else if (textMeshComp != null)
                  textMeshComp.text += c;

               if (charCount % charNumber == 0)
                  SoundManager.getInstance().playSoundEffectByName(soundEffectName);

               charCount++;

               if (textComp != null)
               {
                  int tNewLineCount = textComp.cachedTextGenerator.lineCount;
                  if (tNewLineCount > lineCount)
                  {
                     // Example: font size 30 and the generator going from 1 to 3 lines adds 60 to
                     // the rect height.
                     float tExtend = (tNewLineCount - lineCount) * lineH;

                     float width, height;
                     RectTransformExtensions.GetSize(GetComponent<RectTransform>(), out width, out height);
                     RectTransformExtensions.SetSize(GetComponent<RectTransform>(), width, height + tExtend);

                     lineCount = tNewLineCount;
                  }
               }

               // Each character waits letterPause, so 100 characters at the default 0.03 take
               // about 3 seconds.
               yield return new WaitForSeconds(letterPause);
            }
         }
      }
      else
      {
         foreach (char c in message)
         {
            if (textComp != null)
               textComp.text += c;
            else if (textMeshComp != null)
               textMeshComp.text += c;

            if (charCount++ % charNumber == 0)
               SoundManager.getInstance().playSoundEffectByName(soundEffectName);

            yield return new WaitForSeconds(letterPause);
         }
      }

      // Skipped when the coroutine is stopped before the last character.
      if (onFinishCB != null)
         onFinishCB();

      yield return null;
   }

   public void stop()
   {
      if (currCoroutine != null)
      {
         StopCoroutine(currCoroutine);
         currCoroutine = null;
      }
   }

   /// <summary>
   /// onFinishCB is invoked here even if typing had already finished and called it.
   /// </summary>
   public void displayFull()
   {
      if (textComp != null || textMeshComp != null)
      {
         stop();
      }

      if (textComp != null)
      {
         textComp.text = message;

         // update the actual height: something must invalide when using contentSizeFitter, so it requires calling that function again
         float tNewH = Utils.getActualHeight(this.gameObject);
         RectTransformExtensions.SetHeight(this.gameObject, tNewH);
      }
      else if (textMeshComp != null)
      {
         textMeshComp.text = message;
      }

      if (onFinishCB != null)
         onFinishCB();
   }
}
