/*
 * Makes a black full-screen sprite and fades it. CreateFadeScreen builds it opaque or clear.
 * FadeInOut fades it to opaque, raises VISIBLE, holds, fades it clear and raises INVISIBLE, so
 * listeners can change the scene while the cover hides it.
 */
using DG.Tweening;
using UnityEngine;

namespace EduUtils.Visual.FadeScreen
{
    /// <summary>The states a FadeScreen reports; names that mean the same state share its value.</summary>
    public enum FadeState
    {
        VISIBLE = 0,
        /// <summary>
        /// HIDDENALL and MID_WAY equal VISIBLE, so a listener testing for either also catches the
        /// moment the cover is fully opaque.
        /// </summary>
        HIDDENALL = VISIBLE,
        MID_WAY = VISIBLE,

        INVISIBLE = 1
    }

    /// <summary>A full-screen cover that fades in, holds while the game changes behind it, and fades out.</summary>
    public class FadeScreen : MonoBehaviour
    {
        public delegate void FadeDelegate(FadeScreen target, FadeState state);

        public event FadeDelegate FadeEvent;

        private const float screenSize = 100f;

        public static FadeScreen CreateFadeScreen(FadeState state, string sortingLayerName)
        {
            GameObject screen = new GameObject("FadeScreen");
            screen.transform.localScale = new Vector3(screenSize, screenSize, 1f);

            SpriteRenderer spriteRenderer = screen.AddComponent<SpriteRenderer>();
            spriteRenderer.sortingLayerName = sortingLayerName;
            // Scaled 100 times and drawn last in its sorting layer, so it covers everything in
            // that layer.
            spriteRenderer.sortingOrder = short.MaxValue;
            spriteRenderer.color = new Color(0f, 0f, 0f, state == FadeState.VISIBLE ? 1f : 0f);

            return screen.AddComponent<FadeScreen>();
        }

        public void FadeInOut(float fadeTime, float holdTime)
        {
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            // Stops any fade in progress without firing its callbacks, so a second call restarts
            // from the current alpha instead of running two chains at once.
            spriteRenderer.DOKill();
            spriteRenderer.DOFade(1f, fadeTime).OnComplete(() =>
            {
                Raise(FadeState.VISIBLE);
                spriteRenderer.DOFade(0f, fadeTime).SetDelay(holdTime).OnComplete(() =>
                {
                    Raise(FadeState.INVISIBLE);
                });
            });
        }

        private void Raise(FadeState state)
        {
            FadeEvent?.Invoke(this, state);
        }
    }
}
