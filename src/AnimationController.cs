using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Client;
using UnityEngine;

/// <summary>
/// Runs the board's timed animations: board cards moving to their layout positions, cards flipping
/// between face up and face down, and a drawn card presented in front of the camera before it joins
/// the hand. LayoutRoot advances them through ManualUpdate and waits for IsPlaying to turn false
/// before the next state is shown.
/// </summary>
public class AnimationController
{
    const float kMoveTime = 0.3f;
    const float kFlipTime = 0.3f;
    const float kPresentFlyTime = 0.35f;
    const float kPresentHoldTime = 0.35f;
    const float kPresentScale = 1.5f;
    const float kPresentZ = -2f;

    /// <summary>
    /// Apply gets the elapsed share of the duration, 0 to 1; Finished runs once after the last
    /// Apply.
    /// </summary>
    class Animation
    {
        public object Target;
        public bool IsMove;
        public float Duration;
        public float Elapsed;
        public Action<float> Apply;
        public Action Finished;
    }

    private List<Animation> mAnimations = new List<Animation>();

    private Camera mLayoutCamera;

    public void Inject(Camera layoutCamera)
    {
        mLayoutCamera = layoutCamera;
    }

    public bool IsPlaying()
    {
        return mAnimations.Count > 0;
    }

    /// <summary>
    /// Finished callbacks may start new animations, so the list is copied before it is walked.
    /// </summary>
    public void ManualUpdate(float deltaTime)
    {
        foreach (var animation in mAnimations.ToList())
        {
            animation.Elapsed += deltaTime;
            float ratio = Mathf.Clamp01(animation.Elapsed / animation.Duration);
            animation.Apply(ratio);
            if (ratio >= 1f)
            {
                mAnimations.Remove(animation);
                animation.Finished?.Invoke();
            }
        }
    }

    /// <summary>
    /// A newer animation of the same kind on the same object replaces the running one.
    /// </summary>
    void Play(Animation animation)
    {
        mAnimations.RemoveAll(a => a.Target == animation.Target && a.IsMove == animation.IsMove);
        mAnimations.Add(animation);
    }

    public void PlayCardFlip(CardObject cardObject, CardState from, CardState to)
    {
        Play(new Animation
        {
            Target = cardObject,
            Duration = kFlipTime,
            Apply = t =>
            {
                cardObject.AnimateCardStateFlip(from, to, Interpolation.EaseInOutCubic(t));
                cardObject.Refresh(cardObject.CardInstance);
            }
        });
    }

    /// <summary>
    /// Flies the card from where it is to the middle of the view, enlarged, holds it there, then
    /// hands it to onComplete.
    /// </summary>
    public void PlayPresentCard(HandCardObject card, Action<HandCardObject> onComplete)
    {
        Vector3 start = card.transform.position;
        float startScale = card.transform.localScale.x;
        Vector3 end = mLayoutCamera.transform.position;
        end.z = kPresentZ;
        float endScale = card.HomeScale * kPresentScale;
        float flyShare = kPresentFlyTime / (kPresentFlyTime + kPresentHoldTime);

        Play(new Animation
        {
            Target = card,
            IsMove = true,
            Duration = kPresentFlyTime + kPresentHoldTime,
            Apply = t =>
            {
                float fly = Interpolation.EaseOutCubic(Mathf.Clamp01(t / flyShare));
                card.transform.position = Vector3.Lerp(start, end, fly);
                card.transform.rotation = Quaternion.identity;
                card.transform.localScale = Vector3.one * Mathf.Lerp(startScale, endScale, fly);
            },
            Finished = () => onComplete?.Invoke(card)
        });
    }

    /// <summary>
    /// Every card object with a position in the layout is switched on and moved there; cards
    /// without one stay as Populate left them. A card already in place is set without an animation.
    /// </summary>
    public void MoveCardsToDisplayState(DisplayState displayState, CardObjectCache cardObjectCache, ClientGameState gameState)
    {
        foreach (var position in displayState.CardPositions)
        {
            var cardObject = cardObjectCache.GetCardObjectOrNull(position.Key);
            if (cardObject == null)
            {
                continue;
            }

            cardObject.gameObject.SetActive(true);

            Vector3 start = cardObject.transform.localPosition;
            Vector3 end = position.Value;
            if ((end - start).magnitude < 0.001f)
            {
                mAnimations.RemoveAll(a => a.Target == cardObject && a.IsMove);
                cardObject.transform.localPosition = end;
                continue;
            }

            Play(new Animation
            {
                Target = cardObject,
                IsMove = true,
                Duration = kMoveTime,
                Apply = t => cardObject.transform.localPosition = Vector3.Lerp(start, end, Interpolation.EaseOutCubic(t))
            });
        }
    }
}
