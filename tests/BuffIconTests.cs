/*
 * Checks the HUD strip of buff icons. A helper builds an icon prefab with an icon and a timer
 * mask, a layout, and a sprite for the ASPD buff type, then initialises the strip. The strip's
 * start and stop watchers are registered on the hero's action-speed component. Starting an
 * alteration shows one icon with the right sprite, and its mask runs down while time passes. The
 * icon leaves the layout when the alteration ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class BuffIconTests
{
    /// <summary>The in-game HUD's buff icon strip: an icon prefab (icon and timer mask), a layout and one sprite a buff type.</summary>
    static BuffIconsManager IconStrip(out Sprite aspd, out Transform layout)
    {
        // The prefab stays inactive while its icon and mask images are wired.
        var prefab = new GameObject("BuffIcon");
        prefab.SetActive(false);
        var icon = prefab.AddComponent<BuffIconUI>();
        foreach (string part in new[] { "m_AlterationIcon", "m_AlterationIconMask" })
        {
            var image = new GameObject(part).AddComponent<Image>();
            image.transform.SetParent(prefab.transform, false);
            // The icon image becomes the first child and the mask the second, and the assertions
            // below rely on that order.
            Set(icon, part, image);
        }

        var hud = new GameObject("BuffIcons");
        var strip = hud.AddComponent<BuffIconsManager>();
        var layoutObject = new GameObject("Layout").AddComponent<Image>();
        layout = layoutObject.transform;
        Set(strip, "m_buffIconsLayout", layoutObject.rectTransform);
        Set(strip, "m_buffIconPrefab", prefab);
        // The sprite table is read from the strip, given an ASPD sprite and assigned back to the
        // strip.
        object sprites = TestSetup.Get<object>(strip, "m_buffIconSprites");
        aspd = (Sprite)Activator.CreateInstance(typeof(Sprite), true);
        Set(sprites, "ASPD", aspd);
        Set(strip, "m_buffIconSprites", sprites);
        strip.Initialize();
        return strip;
    }

    [Fact]
    public void AnActionSpeedAlterationShowsAnIconThatRunsDownAndLeavesWithIt()
    {
        TestSetup.FreshPlayer();
        BuffIconsManager strip = IconStrip(out Sprite aspd, out Transform layout);
        GamePlayer hero = Hero();
        ((IBuffComponent)hero.ActionAlterationComponent).RegisterBuffWatchers(strip.StartBuffWatcher, strip.StopBuffWatcher);
        // Initialize fills the layout with ten icons. They stay inactive, so
        // GetComponentsInChildren finds none of them until a buff starts.
        Assert.Equal(10, layout.childCount);

        hero.ActionAlterationComponent.StartActionAlteration(new ActionAlterationEffectData(-0.2f, 1f, null), 1);
        BuffIconUI shown = Assert.Single(layout.GetComponentsInChildren<BuffIconUI>());
        Assert.Same(aspd, shown.transform.GetChild(0).GetComponent<Image>().sprite);

        RunFor(0.5f, strip.ManualUpdate);
        Image mask = shown.transform.GetChild(1).GetComponent<Image>();
        // Halfway through the one-second alteration, the mask is about half filled.
        Assert.InRange(mask.fillAmount, 0.4f, 0.6f);
        // Updating the alteration as well ends it, and the stop watcher then takes its icon away.
        RunFor(0.6f, () => { strip.ManualUpdate(); hero.ActionAlterationComponent.ManualUpdate(); });
        Assert.Empty(layout.GetComponentsInChildren<BuffIconUI>());
    }
}
