/*
 * Sends a profile accessor's pending edits to the federated player profile. Commit turns the int,
 * string and float entries of m_data into a JSON fragment and drops each key whose value already
 * matches the stored profile in the accessor's public or private scope. It posts whatever is left
 * together with a public flag. Entries leave m_data only after the server call succeeds.
 */
using System.Collections.Generic;
using Rendavio.Online.OMS;
using WelroLor;
using Rendavio.Online.RendezVous;
using Rendavio.Online.Guild;
using SimpleJSON;
using System.Linq;
using Rendavio.Online;
namespace WelroLor
{
    public abstract class FederatedProfileAccessor : ProfileAccesssor
    {

        public override void Commit()
        {
            string scope=(IsPublic())?"public":"private";

            if (m_data.Count>0)
            {

                GuildService service=OnlineMainProcess.GuildService;
                Dictionary<string, string> map = new Dictionary<string, string>();
                JSONClass newDataFragment = new JSONClass();
                // Values of any type other than int, string or float get no key in the fragment.
                foreach (KeyValuePair<string, object> item in m_data)
                {
                    if (item.Value is int)
                    {
                        newDataFragment.Add(item.Key, new JSONData((int)item.Value));
                    }
                    string s = item.Value as string;
                    if (s != null)
                    {
                        newDataFragment.Add(item.Key, new JSONData(s));
                    }
                    if (item.Value is float)
                    {
                        newDataFragment.Add(item.Key, new JSONData((float)item.Value));
                    }
                }

                List<string> removeList = new List<string>();
                // When the owner has no federated profile, or that scope node is absent, every key
                // counts as changed and is kept.
                foreach (KeyValuePair<string, JSONNode> item in newDataFragment)
                {
                    if (Owner.FederatedProfile == null)
                    {
                        continue;
                    }
                    JSONNode nodeScope=Owner.FederatedProfile[scope];
                    if (nodeScope == null)
                    {
                        continue;
                    }
                    JSONNode fedNode = nodeScope[item.Key];
                    if (JSONNoGarbage.IsJsonNodeEqual(fedNode, item.Value))
                    {
                        removeList.Add(item.Key);
                    }
                }
                foreach (string keyToRemove in removeList)
                {
                    newDataFragment.Remove(keyToRemove);
                }


                bool hasChanged = newDataFragment.Children.Any();

                // With nothing left to send, no request is made and m_data keeps all its entries.
                if (!hasChanged)
                {
                    return;
                }
                map["data"] = JsonHelper.ToJson(newDataFragment);
                map["public"] = (IsPublic()) ? "1" : "0";

                // Snapshot of every pending entry, including keys just dropped as unchanged. On
                // success, each key whose current value still equals the snapshot is cleared, so
                // an edit made while the call is in flight survives. Example: level 3 is sent,
                // level is set to 4 before the reply, and 4 stays pending.
                Dictionary<string, object> sentData = new Dictionary<string, object>(m_data);
                AsyncValue<JSONNode> setFederatedPlayerProfileAV = service.OnlineMobileServices.SetPlayerFederatedProfileGameData(map);
                setFederatedPlayerProfileAV.Then += delegate ()
                {
                    foreach (KeyValuePair<string, object> sent in sentData)
                    {
                        object current;
                        if (m_data.TryGetValue(sent.Key, out current) && object.Equals(current, sent.Value))
                        {
                            m_data.Remove(sent.Key);
                        }
                    }
                };
            }


        }
    }
}
