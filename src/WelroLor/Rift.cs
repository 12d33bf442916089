/*
 * Holds a rift and its war effort: time windows, a required gear quantity, type, element and
 * quality, current progress, and the player's three best scores. SetRandomValues fills the fields
 * from a random generator, UpdatePlayerScore keeps the top three scores and their sum in step, and
 * the two text members format the effort for display.
 */
using System;
using System.Linq;

namespace WelroLor {
  public sealed class Rift {
    public Int32[] PlayerBestScores = new Int32[3];
    public Int32 PlayerBestScoresSum = 0;
    public DateTime RiftEnd = DateTime.MinValue;
    public DateTime RiftStart = DateTime.MinValue;
    public Int32 WarEffortQuality = 0;
    public Int32 WarEffortValue = 0;
    public GearElement WarEffortElement = GearElement.Fire;
    public DateTime WarEffortEnd = DateTime.MinValue;
    public DateTime WarEffortEndColdDown = DateTime.MinValue;
    public GearType WarEffortGearType = GearType.Boots;
    public Int32 WarEffortQuantity = 4;
    public DateTime WarEffortStart = DateTime.MinValue;
    public WarEffortState State;

    public String WarEffortGeartTypeAsText {
      get {
        // Max is shown as the generic word "Gear", and an element of Count as no text.
        var gearType = WarEffortGearType == GearType.Max ? "Gear" : WarEffortGearType.ToString();
        var element = WarEffortElement == GearElement.Count ? String.Empty : WarEffortElement.ToString();

        return String.Format("{0} {1} {2} Level {3}", WarEffortQuantity, element, gearType, WarEffortQuality);
      }
    }

    public void SetRandomValues(Int32 seed=-1) {
      // A seed of -1 gives a time-seeded generator; any other seed repeats the same sequence.
      var random = seed == -1 ? new Random() : new Random(seed);
      WarEffortValue = random.Next() % 10;
      // Quantity is the value plus 1 to 10, so it always exceeds the value: value 3 with a draw of
      // 4 gives quantity 8.
      WarEffortQuantity = WarEffortValue + (random.Next() % 10)+1;
      WarEffortQuality = random.Next() % 4;
      WarEffortGearType = (GearType)(random.Next() % 16);
      if (WarEffortGearType == GearType.WEAPONS) {
        WarEffortGearType = GearType.Max;
      }
      WarEffortElement = (GearElement)(random.Next() % 5);

      RiftStart = DateTime.Now.AddDays(-2 + random.NextDouble()*4);
      RiftEnd = RiftStart.AddDays(2);
      PlayerBestScoresSum = random.Next()%1000;
      switch (random.Next()%3) {
        case 0: WarEffortStart = DateTime.Now.AddHours(-24); break;
        case 1: WarEffortStart = DateTime.Now.AddHours(-9); break;
        case 2: WarEffortStart = DateTime.Now.AddHours(-1); break;
      }
      // The effort lasts four hours and is followed by a twelve-hour cooldown.
      WarEffortEnd = WarEffortStart.AddHours(4);
      WarEffortEndColdDown = WarEffortEnd.AddHours(12);
      UpdatePlayerScore(random.Next() % 100);
      UpdatePlayerScore(random.Next() % 100);
      UpdatePlayerScore(random.Next() % 100);
    }

    public void UpdatePlayerScore(Int32 newScore) {
      // Relies on the array being sorted descending so index 2 holds the lowest score: [9,5,2]
      // with 7 becomes [9,5,7], then [9,7,5] with sum 21.
      PlayerBestScores[2] = Math.Max(PlayerBestScores[2], newScore);
      PlayerBestScores = PlayerBestScores.OrderByDescending(c => c).ToArray();
      PlayerBestScoresSum = PlayerBestScores.Sum();
    }

    public String GetWarEffortPercent(Int32 inc=0) {
      // With value 3 and quantity 8, inc 0 gives "37.5%"; inc lets a caller preview the percentage
      // after adding progress.
      return String.Format("{0:0.##}%", (WarEffortValue + inc)*100.0/WarEffortQuantity);
    }
  }
}
