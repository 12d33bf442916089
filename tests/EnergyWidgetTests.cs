/*
 * Builds an EnergyWidgetHolder by hand and checks two things: the quantity text reads stock/max,
 * and the countdown shows only while energy is below max. Its texts are wired while the object is
 * inactive and then activated. Since the widget hears the manager only while active, later
 * deactivation freezes its texts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using Xunit;
using static HeroScaffold;

[Collection("GameData")]
public class EnergyWidgetTests
{
    [Fact]
    public void TheEnergyWidgetShowsTheStockAndTheTimeToTheNextRefillWhileNotFull()
    {
        TestSetup.FreshPlayer();
        EnergyManager energy = GameDataBoot.GlobalData.PlayerProfile.Energy;
        energy.Initialize();
        var go = new GameObject("EnergyWidget");
        // Kept inactive until its fields are set, so whatever runs on activation finds them
        // filled.
        go.SetActive(false);
        var widget = go.AddComponent<EnergyWidgetHolder>();
        Text quantity = new GameObject("Quantity").AddComponent<Text>();
        Text timeLeft = new GameObject("TimeLeft").AddComponent<Text>();
        Set(widget, "m_quantityDisplayed", quantity);
        Set(widget, "m_icone", new GameObject("Icon").AddComponent<Image>());
        Set(widget, "m_timeLeft", timeLeft);
        go.SetActive(true);
        int max = energy.MaxEnergy;

        energy.RequestConsumeEnergy(6, () => { }, e => Assert.Fail(e.ToString()));
        PlayerLoop.RunFrame();

        Assert.Equal((max - 6) + "/" + max, quantity.text);
        Assert.True(timeLeft.enabled);
        // The countdown text is read as minutes and seconds, with no hours part.
        var shown = TimeSpan.ParseExact(timeLeft.text, @"mm\:ss", null);
        // Because only mm:ss is shown, the expected range uses the refill delay modulo 3600,
        // dropping whole hours.
        Assert.InRange(shown.TotalSeconds, EnergyManager.c_refillDelaySecs % 3600 - 5, EnergyManager.c_refillDelaySecs % 3600);

        // Adds exactly one refill's cost, so the refill cannot fail for lack of hard currency.
        GameDataBoot.GlobalData.PlayerProfile.Resources.AddCurrency(MightyCurrencyType.Hard, (uint)energy.GetRefillCost());
        energy.RequestRefillEnergy(() => { }, e => Assert.Fail(e.ToString()));
        Assert.Equal(max + "/" + max, quantity.text);
        Assert.False(timeLeft.enabled);

        // Once hidden, the widget no longer hears the manager.
        go.SetActive(false);
        energy.RequestConsumeEnergy(1, () => { }, e => Assert.Fail(e.ToString()));
        Assert.Equal(max + "/" + max, quantity.text);
    }
}
