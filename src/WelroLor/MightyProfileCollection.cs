/*
 * Exposes one named array of a guild's JSON data, such as members or invitations, as indexed rows
 * whose fields are read by position. Data comes from a page assigned to Collection when one is
 * set, otherwise from the owner's ClanInfo. Offset, Limit and Count describe the loaded page.
 * GetNode turns an overall row index into a position inside that page before reading one field,
 * and every Get method wraps it, returning an empty string or null when the row lies past the
 * page.
 */
using System;
using SimpleJSON;

namespace WelroLor {
  public class MightyProfileCollection {
    private readonly String m_field;
    private readonly MightyOnlineGuild m_owner;

    public MightyProfileCollection(MightyOnlineGuild owner, string field) {
      m_field = field;
      m_owner = owner;
    }

    public JSONClass BaseCollection {
      get { return m_owner.ClanInfo; }
    }

    public JSONClass Collection { get; set; }

    public JSONArray JSon {
      get {
        // Prefers the assigned page, falls back to the owner's full data, and yields an empty
        // array when neither exists.
        var collection = Collection ?? m_owner.ClanInfo;

        return collection == null
                 ? new JSONArray()
                 : collection[m_field].AsArray;
      }
    }

    public Int32 Offset {
      get {
        if (Collection == null) {
          return 0;
        }

        return Collection["offset"].AsInt;
      }
    }

    public Int32 Count {
      get {
        if (Collection == null) {
          if (m_owner.ClanInfo == null) {
            return 0;
          }
          else {
            // Without a page, the total comes from a sibling key named after the field, e.g. field
            // "members" reads "membersCount".
            return m_owner.ClanInfo[m_field + "Count"].AsInt;
          }
        }

        return Collection["total"].AsInt;
      }
    }

    public Int32 Limit {
      get {
        if (Collection == null) {
          // Default page size when no page has been loaded.
          return 50;
        }

        return Collection["limit"].AsInt;
      }
    }

    public JSONNode GetNode(Int32 index, String param) {
      JSONNode node = null;
      var collection = Collection ?? m_owner.ClanInfo;

      // Converts the overall index to a position in the current page: with Offset 50 and Limit 50,
      // index 57 reads row 7, while index 120 gives 70, which is not below the limit, so null is
      // returned.
      var nodeIndex = index - Offset;
      var limit = Limit;
      if (nodeIndex < limit) {
        node = collection[m_field][nodeIndex][param];
      }

      return node;
    }

    public String GetRole(Int32 index) {
      var node = GetNode(index, "role");

      return node != null ? node.Value : String.Empty;
    }

    public String GetName(Int32 index) {
      var node = GetNode(index, "name");

      return node != null ? node.Value : String.Empty;
    }

    public String GetInviterName(Int32 index) {
      var node = GetNode(index, "inviter_name");

      return node != null ? node.Value : String.Empty;
    }

    public String GetLevel(Int32 index) {
      var node = GetNode(index, "level");

      return node != null ? node.Value : String.Empty;
    }

    public String GetGP(Int32 index) {
      var node = GetNode(index, "guild_points");

      return node != null ? node.Value : String.Empty;
    }

    public String GetBanDate(Int32 index) {
      var node = GetNode(index, "banDate");

      return node != null ? node.Value : String.Empty;
    }

    public String GetBanReason(Int32 index) {
      var node = GetNode(index, "reason");

      return node != null ? node.Value : String.Empty;
    }

    public String GetCreationDate(Int32 index) {
      var node = GetNode(index, "creationDate");

      return node != null ? node.Value : String.Empty;
    }

    public String GetInvitationMessage(Int32 index) {
      var node = GetNode(index, "message");

      return node != null ? node.Value : String.Empty;
    }

    public MightyOnlineProfile GetInviter(Int32 index) {
      var inviterNode = GetNode(index, "inviter");

      return inviterNode != null
               ? new MightyOnlineProfile { ProfileId = inviterNode.Value }
               : null;
    }

    public String GetProfileId(Int32 index) {
      // Invitation rows store the player under "invitee"; every other field uses "profileId".
      return m_field == "invitations"
               ? (String)GetNode(index, "invitee")
               : (String)GetNode(index, "profileId");
    }
  }
}
