/*
 * Runs the shared profile's energy manager through four cases: a spend, a refused overspend, a
 * refused refill without hard currency and a paid refill. It checks stock, the refill clock,
 * currencies and listener calls. The class sits in the GameData collection, so currencies carry
 * over between tests, and the test sets hard currency itself before each refill case.
 */
using System;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class EnergyTests
{
    [Fact]
    public void SpendingEnergyStartsTheRefillClockAndARefillForHardCurrencyFillsItAndGivesRaidTickets()
    {
        MightyPlayerProfile profile = GameDataBoot.GlobalData.PlayerProfile;
        EnergyManager energy = profile.Energy;
        energy.Initialize();
        int refreshes = 0;
        Action listener = () => refreshes++;
        energy.RegisterEnergyRefreshListener(listener);
        int max = energy.MaxEnergy;
        // A freshly initialized manager must start at MaxEnergy. The overspend below fails only
        // because max exceeds the max - 6 left after the first spend.
        Assert.True(energy.IsFull());

        bool spent = false;
        energy.RequestConsumeEnergy(6, () => spent = true, e => Assert.Fail(e.ToString()));
        Assert.True(spent);
        Assert.Equal(max - 6, energy.CurrentEnergy);
        // Spending starts the refill clock. NextRefill must lie between c_refillDelaySecs - 5 and
        // c_refillDelaySecs seconds ahead, and the 5 seconds of slack cover time passed since the
        // spend.
        Assert.InRange((energy.NextRefill - DateTime.UtcNow).TotalSeconds, EnergyManager.c_refillDelaySecs - 5, EnergyManager.c_refillDelaySecs);

        EnergyManager.EnergyError? error = null;
        energy.RequestConsumeEnergy(max, () => Assert.Fail("spent more than the stock"), e => error = e);
        Assert.Equal(EnergyManager.EnergyError.NotEnoughEnergy, error);

        MightyResourcesPack resources = profile.Resources;
        uint hardBefore = resources.Currencies[(int)MightyCurrencyType.Hard];
        // Hard currency is drained only when it could pay for a refill, so the next request must
        // fail with NotEnoughCurrency.
        if (hardBefore >= energy.GetRefillCost())
            resources.SpendCurrency(MightyCurrencyType.Hard, hardBefore, "test", "test");
        error = null;
        energy.RequestRefillEnergy(() => Assert.Fail("refilled without currency"), e => error = e);
        Assert.Equal(EnergyManager.EnergyError.NotEnoughCurrency, error);

        resources.AddCurrency(MightyCurrencyType.Hard, 100);
        uint hard = resources.Currencies[(int)MightyCurrencyType.Hard];
        uint tickets = resources.Currencies[(int)MightyCurrencyType.RaidTicket];
        // The cost is read after adding 100 and before the refill, so the hard balance must fall
        // by exactly this amount.
        int cost = energy.GetRefillCost();
        bool refilled = false;
        energy.RequestRefillEnergy(() => refilled = true, e => Assert.Fail(e.ToString()));

        Assert.True(refilled);
        Assert.Equal(max, energy.CurrentEnergy);
        Assert.Equal(hard - (uint)cost, resources.Currencies[(int)MightyCurrencyType.Hard]);
        Assert.Equal(tickets + (uint)energy.GetBonusRaidTicketsQuantity(), resources.Currencies[(int)MightyCurrencyType.RaidTicket]);
        // The spend and the paid refill each count as a refresh, so the listener must have run at
        // least twice.
        Assert.True(refreshes >= 2);
        energy.UnregisterEnergyRefreshListener(listener);
    }
}
