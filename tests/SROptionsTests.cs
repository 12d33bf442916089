/*
 * Exercises debug cheat options on a fresh player: granting soft currency to the profile,
 * bypassing the energy check when quests start, and dumping loaded resources of each kind to CSV
 * files.
 */
using System.IO;
using System.Linq;
using WelroLor;
using UnityEngine;
using Xunit;

public class SROptionsTests
{
    [Fact]
    public void ProfileCheatsWaitForAProfileAndThenGrantCurrency()
    {
        TestSetup.FreshPlayer();
        // These cheats run before the profile's resources are read. Whatever they changed is
        // already included in soft, so only the next call's effect is measured.
        SROptions.Current.AddLargeQuantityOfSoftCurrency();
        SROptions.Current.CompleteFloor();

        MightyResourcesPack resources = GameDataBoot.GlobalData.PlayerProfile.Resources;
        uint soft = resources.Currencies[(int)MightyCurrencyType.Soft];
        SROptions.Current.AddLargeQuantityOfSoftCurrency();

        // One call adds exactly 1,000,000 soft currency.
        Assert.Equal(soft + 1000000, resources.Currencies[(int)MightyCurrencyType.Soft]);
    }

    [Fact]
    public void WithTheEnergyCheckOffQuestsCostNoEnergy()
    {
        TestSetup.FreshPlayer();
        EnergyManager energy = GameDataBoot.GlobalData.PlayerProfile.Energy;
        // Initialize must run before CurrentEnergy is read.
        energy.Initialize();
        int before = energy.CurrentEnergy;

        // SROptions.Current is shared, so the toggle is undone in finally. The assertion after
        // finally shows that a second toggle turns the check back on.
        SROptions.Current.ToggleEnergyCheck();
        try
        {
            Assert.True(SROptions.Current.IsEnergyCheckDisabled);
            bool started = false;
            // The request asks for one more energy than is available. The success callback must
            // still run before the call returns, and the failure callback would fail the test.
            energy.RequestConsumeEnergy(before + 1, () => started = true, e => Assert.Fail(e.ToString()));
            Assert.True(started);
            // No energy is taken while the check is off.
            Assert.Equal(before, energy.CurrentEnergy);
        }
        finally
        {
            SROptions.Current.ToggleEnergyCheck();
        }
        Assert.False(SROptions.Current.IsEnergyCheckDisabled);
    }

    [Fact]
    public void DumpsTheLoadedResourcesOfEachKindIntoACsvFile()
    {
        TestSetup.FreshPlayer();
        // The two named particle systems are what the ParticleSystems dump must list.
        new GameObject("Sparks").AddComponent<ParticleSystem>();
        new GameObject("Smoke").AddComponent<ParticleSystem>();

        SROptions.Current.DumpResourcesToCSV();

        // Each kind gets its own file in a Logs folder under the temporary cache path. The kind is
        // the last underscore-separated part of the file name.
        string[] files = Directory.GetFiles(Path.Combine(Application.temporaryCachePath, "Logs"));
        Assert.Equal(new[] { "AnimationClips", "AudioClips", "Meshs", "ParticleSystems", "Textures" },
            files.Select(f => Path.GetFileNameWithoutExtension(f).Split('_').Last()).OrderBy(n => n));
        string particles = File.ReadAllText(files.Single(f => f.EndsWith("_ParticleSystems.csv")));
        // Lines are trimmed and sorted, so line endings and output order do not affect the
        // comparison. Each line has the form name;0;.
        Assert.Equal(new[] { "Smoke;0;", "Sparks;0;" }, particles.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).OrderBy(l => l));
    }
}
