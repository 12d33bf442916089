/*
 * Tests for UI helpers. They cover a slider-driven toggle that switches its on/off objects, thumb
 * sprite and label colour, and an animation-event forwarder that relays events to its listener
 * objects in list order and raises an exception on the first frame when a listed object has no
 * listener. They also cover scaling a card to fit its slot and finding a child by name through
 * nested transforms. Each test starts with TestSetup.FreshPlayer, so objects and state from
 * earlier tests stay out of it.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UIWidgetTests
{
    [Fact]
    public void AToggleShowsItsOnOrOffStateFromTheSlider()
    {
        TestSetup.FreshPlayer();
        var go = new GameObject("Toggle");
        var toggle = go.AddComponent<CustomToggleButton>();
        toggle.OnElement = new GameObject("On");
        toggle.OffElement = new GameObject("Off");
        var thumb = new GameObject("Thumb").AddComponent<Image>();
        Sprite onSprite = new Sprite(), offSprite = new Sprite();
        // These fields are set by name through TestSetup.Set, so the strings must match the
        // toggle's field names or the setup fails.
        TestSetup.Set(toggle, "m_thumbImage", thumb);
        TestSetup.Set(toggle, "m_onTexture", onSprite);
        TestSetup.Set(toggle, "m_offTexture", offSprite);
        TestSetup.Set(toggle, "m_onColor", Color.green);
        toggle.m_optionalText = new GameObject("Label").AddComponent<Text>();
        // No Slider is added here, so the test relies on one being on the toggle's object after
        // AddComponent.
        var slider = go.GetComponent<Slider>();
        // A value of 1 counts as on, and the first frame applies that state.
        slider.value = 1f;

        PlayerLoop.RunFrame();
        Assert.True(toggle.OnElement.activeSelf);
        Assert.False(toggle.OffElement.activeSelf);
        Assert.Same(onSprite, thumb.sprite);
        Assert.Equal(Color.green, toggle.m_optionalText.color);

        // 0.5 counts as off, and the asserts follow without another frame, so the toggle must
        // react to the value change itself; the label turns white when off.
        slider.value = 0.5f;
        Assert.False(toggle.OnElement.activeSelf);
        Assert.True(toggle.OffElement.activeSelf);
        Assert.Same(offSprite, thumb.sprite);
        Assert.Equal(Color.white, toggle.m_optionalText.color);
    }

    /// <summary>
    /// Each recorder logs "objectName:eventName" into a list shared by all listeners, so the order
    /// of calls across listeners shows in one place.
    /// </summary>
    sealed class Recorder : MonoBehaviour, IAnimationEventListener
    {
        public List<string> Log;
        public void OnAnimationEvent(string eventName) { Log.Add(name + ":" + eventName); }
    }

    [Fact]
    public void AnimationEventsAreForwardedToEveryListenerInOrder()
    {
        TestSetup.FreshPlayer();
        var log = new List<string>();
        // Second is created before first, so a matching log proves the forwarder follows the
        // Listeners array rather than creation order.
        var second = new GameObject("second").AddComponent<Recorder>();
        var first = new GameObject("first").AddComponent<Recorder>();
        first.Log = second.Log = log;
        var forwarder = new GameObject("Model").AddComponent<AnimationEventForwarder>();
        forwarder.Listeners = new[] { first.gameObject, second.gameObject };

        // The frame lets the forwarder resolve its listeners before an event is sent.
        PlayerLoop.RunFrame();
        forwarder.OnAnimationEvent("Hit");

        Assert.Equal(new[] { "first:Hit", "second:Hit" }, log);
    }

    [Fact]
    public void AForwarderListingAnObjectWithoutAListenerFailsAtStart()
    {
        TestSetup.FreshPlayer();
        var errors = new List<string>();
        // Only exceptions are collected, so other log output does not affect the single-error
        // assert.
        Application.LogCallback collect = (text, stack, type) => { if (type == LogType.Exception) errors.Add(text); };
        var forwarder = new GameObject("Model").AddComponent<AnimationEventForwarder>();
        forwarder.Listeners = new[] { new GameObject("Deaf") };

        // The handler is attached only around the frame and removed in finally, so it never
        // outlives this test even if RunFrame throws.
        Application.logMessageReceived += collect;
        try { PlayerLoop.RunFrame(); }
        finally { Application.logMessageReceived -= collect; }

        Assert.Contains("no IAnimationEventListener found on Deaf", Assert.Single(errors));
    }

    [Fact]
    public void ACardIsScaledEvenlyToItsSlotsHeight()
    {
        TestSetup.FreshPlayer();
        var slot = new GameObject("Slot").AddComponent<RectTransform>();
        // Worked case: slot height 600 over card height 200 gives 3, and the 150 width scaled to
        // 450 still gives the same factor on every axis.
        slot.sizeDelta = new Vector2(100f, 600f);
        var card = new GameObject("Card").AddComponent<RectTransform>();
        card.sizeDelta = new Vector2(150f, 200f);

        UITools.FitToParentHomothetically(card.gameObject, slot.gameObject);

        Assert.Equal(new Vector3(3f, 3f, 3f), card.localScale);
    }

    [Fact]
    public void ADeepChildIsFoundByNameAtAnyDepth()
    {
        TestSetup.FreshPlayer();
        var body = new GameObject("Body").transform;
        var spine = new GameObject("Spine").transform;
        var hand = new GameObject("Hand").transform;
        spine.SetParent(body);
        hand.SetParent(spine);

        // Hand is a grandchild, and a missing name like Tail yields null.
        Assert.Same(hand, body.FindDeepChild("Hand"));
        Assert.Null(body.FindDeepChild("Tail"));
    }
}
