// Stand-in for the game server's profile endpoints: /save/, /introduce/, saves, shop, fuel, ads, tolls,
// rating, store purchases, stats and the challenge.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace GameServer
{
    public partial class Server
    {
        private const string DefaultName = "Cargo Company Inc.";

        private Profile NewProfile(string device)
        {
            Catalogue c = Catalogue;
            Profile p = new Profile { Id = _profiles.Count + 1, UniqueId = Hex(), SaveKey = Hex(), Device = device, Funds = c.startFunds };
            p.Name = _profiles.Exists(x => x.Name == DefaultName) ? DefaultName + " " + p.Id : DefaultName;
            p.FreeIap.AddRange(c.freeiap);
            Unlock(p);
            _profiles.Add(p);
            return p;
        }

        // Free vehicles come with enough finished jobs (the default one with none).
        private void Unlock(Profile p)
        {
            foreach (Vehicle v in Catalogue.vehicles)
            {
                if (v.price == 0 && v.unlock <= p.Jobs && p.GetVehicle(v.id) == null) p.Vehicles.Add(new[] { v.id, 0, 0 });
            }
        }

        private static object[] Who(Profile p)
        {
            return new object[] { "id", p.Id, "name", p.Name, "uniqueid", p.UniqueId };
        }

        // Without "id": the profile of that uniqueid, or a new one. With "id": the profile, renamed to "name".
        private Dictionary<string, object> SaveProfile(Dictionary<string, object> q)
        {
            string uid = Str(q, "uniqueid"), name = Str(q, "name");
            Profile p;
            if (!q.ContainsKey("id"))
            {
                p = uid == null ? null : _profiles.Find(x => x.UniqueId == uid);
                p = p ?? NewProfile(Str(q, "device"));
            }
            else
            {
                p = FindProfile(Int(q, "id"));
                if (p == null) return Fail("errNoProfile");
                if (p.UniqueId != uid) return Fail("errNoAccess", "id", Int(q, "id"), "name", name, "uniqueid", uid);
                if (p.Password) return Fail("errNoPassword", Who(p));
                if (!string.IsNullOrEmpty(name) && name != p.Name)
                {
                    if (_profiles.Exists(x => x.Name == name)) return Fail("errNameNotAvailable", Who(p));
                    p.Name = name;
                }
            }
            p.Device = Str(q, "device") ?? p.Device;
            return Ok(Who(p).Concat(new object[] { "savekey", p.SaveKey }).ToArray());
        }

        private Dictionary<string, object> Introduce(Profile p, Dictionary<string, object> q)
        {
            if (p.UniqueId != Str(q, "uniqueid")) return Fail("errNoAccess");
            Catalogue c = Catalogue;
            p.Token = Hex();
            p.Device = Str(q, "device") ?? p.Device;
            Unlock(p);
            double day = Now % c.dayLength / c.dayLength;
            Dictionary<string, object> r = Ok("funds", p.Funds, "jobs", p.Jobs, "fuelprice", c.fuelPrice, "advalue", c.adValue,
                "token", p.Token, "statserial", p.StatSerial, "secure", p.Password, "timeofday", day, "daylength", c.dayLength,
                "savekey", p.SaveKey, "items", p.Items, "vehicles", p.Vehicles, "iap", p.Iap, "freeiap", p.FreeIap, "dux", ++_dux);
            if (Info != null) r["info"] = Info;
            if (ChallengeActive) r["challenge"] = c.challenge.objective;
            return r;
        }

        private Dictionary<string, object> GetSave(Profile p)
        {
            Dictionary<string, object> r = Ok("savekey", p.SaveKey, "flags", 0);
            if (p.Save != null)
            {
                r["save"] = Convert.ToBase64String(Utf8(p.Save));
                r["ss"] = Convert.ToBase64String(MD5.HashData(Utf8(Catalogue.offset + "SS" + p.Save + Catalogue.offset)));
            }
            return r;
        }

        // Stores the save when ss is LocalPlayer.GetSaveSerial(save, savekey, offset); the key stays (the game never learns a new one).
        private bool StoreSave(Profile p, string save, string ss)
        {
            string off = Catalogue.offset;
            if (save == null || ss != Convert.ToBase64String(MD5.HashData(Utf8(off + p.SaveKey + save + off)))) return false;
            p.Save = save;
            return true;
        }

        private Dictionary<string, object> BuyItem(Profile p, int id)
        {
            Item it = Catalogue.items.Find(i => i.id == id);
            if (it == null || it.price < 0) return Fail("errNoItem");
            if (!p.Items.Contains(id))
            {
                int[] v = p.GetVehicle(it.vehicle);
                if (v == null || v[1] < it.unlock) return Fail("errNoAccess");
                if (p.Funds < it.price) return Fail("errNoFunds");
                p.Funds -= it.price;
                p.Items.Add(id);
            }
            return Ok("funds", p.Funds, "itemid", id);
        }

        // Paid from funds at the fuel price, or free after an ad (as much as the ad value buys).
        private Dictionary<string, object> BuyFuel(Profile p, Dictionary<string, object> q)
        {
            int amount = Math.Max(0, Int(q, "amount"));
            p.Vehicle = Int(q, "vehicleid");
            if (Bool(q, "funds"))
            {
                int cost = (int)Math.Ceiling(amount * Catalogue.fuelPrice);
                if (p.Funds < cost) return Fail("errNoFunds");
                p.Funds -= cost;
            }
            else
            {
                amount = Math.Min(amount, (int)(Catalogue.adValue / Catalogue.fuelPrice));
            }
            return Ok("funds", p.Funds, "amount", amount * 1000);
        }

        // /ad/ credits the ad value unless consumed (toll, help); /pay/ takes "amount"; /rate/ pays the ad value once.
        private Dictionary<string, object> Spend(Profile p, string ep, Dictionary<string, object> q)
        {
            if (ep == "rate" && p.Rated) return Fail("errRated");
            if (p.Token == null || Str(q, "token") != p.Token) return Fail("errToken");
            if (ep == "rate")
            {
                p.Rated = true;
                p.Funds += Catalogue.adValue;
                return Ok("funds", p.Funds);
            }
            if (ep == "pay")
            {
                int amount = (int)Math.Ceiling(Convert.ToDouble(Get(q, "amount") ?? 0));
                if (amount < 0 || p.Funds < amount) return Fail("errNoFunds");
                p.Funds -= amount;
            }
            else if (!Bool(q, "consume"))
            {
                p.Funds += Catalogue.adValue;
            }
            p.Token = Hex();
            return Ok("token", p.Token, "funds", p.Funds);
        }

        // A store receipt counts once and for one profile; "freeiap" only for the profile's free products.
        private Dictionary<string, object> Purchase(Profile p, string id, string receipt)
        {
            Product pr = Catalogue.iap.Find(x => x.id == id);
            if (pr == null) return Fail("errNoItem");
            bool grant = true;
            if (receipt == "freeiap")
            {
                if (!p.FreeIap.Remove(id)) return Fail("errFreeIAP");
            }
            else if ((receipt = ReceiptTransaction(receipt, id)) == null)
            {
                return Fail("errIAPReceipt");
            }
            else if (_receipts.TryGetValue(receipt, out int owner))
            {
                if (owner != p.Id) return Fail("errIAPUsed");
                grant = false;
            }
            else
            {
                _receipts[receipt] = p.Id;
            }
            if (grant)
            {
                p.Funds += pr.funds;
                foreach (int v in pr.vehicles) if (p.GetVehicle(v) == null) p.Vehicles.Add(new[] { v, 0, 0 });
                foreach (int i in pr.items) if (!p.Items.Contains(i)) p.Items.Add(i);
                if (pr.funds == 0 && !p.Iap.Contains(id)) p.Iap.Add(id);
            }
            return Ok("iapid", id, "funds", p.Funds, "items", p.Items, "vehicles", pr.vehicles);
        }

        // The transaction id of a store receipt (JSON naming the product and a transaction), or null.
        // The store's signature can only be checked by the store's own validator, in the game.
        private static string ReceiptTransaction(string receipt, string productId)
        {
            try
            {
                JsonElement r = JsonDocument.Parse(receipt).RootElement;
                string t = r.GetProperty("TransactionID").GetString();
                return r.GetProperty("ProductID").GetString() == productId && !string.IsNullOrEmpty(t) ? t : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Dictionary<string, object> Refund(Profile p, string id)
        {
            Product pr = Catalogue.iap.Find(x => x.id == id);
            if (pr == null) return Fail("errNoItem");
            p.Iap.Remove(id);
            p.Vehicles.RemoveAll(v => pr.vehicles.Contains(v[0]));
            p.Items.RemoveAll(i => pr.items.Contains(i));
            return Ok("items", p.Items, "vehicles", p.Vehicles, "iap", p.Iap);
        }

        // One batch of play stats: adds the distance to the vehicle's mileage; the save may ride along.
        private Dictionary<string, object> Stats(Profile p, Dictionary<string, object> q)
        {
            if (Int(q, "serial") != p.StatSerial) return Fail("errSerial");
            IDictionary<string, object> s = Get(q, "stats") as IDictionary<string, object>;
            int[] v = p.GetVehicle(Int(s, "vehicle"));
            if (v == null) return Fail("errNoVehicle");
            v[2] += Int(s, "distance");
            p.StatSerial++;
            if (q.ContainsKey("save")) StoreSave(p, Str(q, "save"), Str(q, "ss"));
            return Ok("serial", p.StatSerial);
        }

        // ---- the challenge: progress grows by finished jobs; rewards are paid once after it ends

        private bool ChallengeActive
        {
            get { return Catalogue.challenge != null && Now >= ChallengeStart && Now < ChallengeStart + ChallengeLength; }
        }

        private int TopValue => Math.Max(1, Catalogue.challenge.rewards.Select(x => x[0]).DefaultIfEmpty(1).Max());

        // [position %, money, 0, 0, value], highest first as ChallengeSheet reads them; the top reward sits at 90 %.
        private List<int[]> Rewards()
        {
            return Catalogue.challenge.rewards.OrderByDescending(x => x[0]).Select(x => new[] { x[0] * 90 / TopValue, x[1], 0, 0, x[0] }).ToList();
        }

        private double Position(Profile p)
        {
            return Math.Round(Math.Min(1.0, p.ChallengeValue * 0.9 / TopValue), 4);
        }

        // The reward at the player's position, interpolated the way ChallengeSheet shows it.
        private int ChallengeReward(Profile p)
        {
            double me = Position(p), cplPos = 0, nextPos = 1;
            int cur = -1, cpl = 0;
            foreach (int[] r in Rewards())
            {
                double pos = r[0] / 100.0;
                if (cplPos != 0) break;
                if (me < pos) { cur = r[1]; nextPos = pos; }
                else { cpl = r[1]; cplPos = pos; if (cur == -1) cur = cpl; }
            }
            double t = Math.Clamp((me - cplPos) / (nextPos - cplPos), 0, 1);
            return Math.Max(0, (int)Math.Round(cpl + (cur - cpl) * t));
        }

        private Dictionary<string, object> ChallengeInfo(Profile p)
        {
            Dictionary<string, object> r = Ok();
            Challenge c = Catalogue.challenge;
            if (c == null) return r;
            if (Now >= ChallengeStart + ChallengeLength && !p.ChallengePaid && p.ChallengeValue > 0)
            {
                int money = ChallengeReward(p);
                p.Funds += money;
                p.ChallengePaid = true;
                r["reward"] = money;
                r["funds"] = p.Funds;
            }
            if (ChallengeActive)
            {
                r["challenge"] = new Dictionary<string, object> { { "objective", c.objective }, { "requirements", c.requirements },
                    { "pos", Position(p) }, { "value", p.ChallengeValue }, { "rewards", Rewards() },
                    { "remaining", (int)(ChallengeStart + ChallengeLength - Now) } };
            }
            return r;
        }

        // How much a finished job adds to the challenge (0 when it misses a requirement).
        private int ChallengeChange(Profile p, Job j)
        {
            foreach (string kind in new[] { "vehicle", "cargo" })
            {
                List<int> ids = Catalogue.challenge.requirements.Where(x => x.name == kind).Select(x => x.id).ToList();
                if (ids.Count > 0 && !ids.Contains(kind == "vehicle" ? p.Vehicle : j.CargoId)) return 0;
            }
            string o = Catalogue.challenge.objective;
            return o == "weight" ? j.Weight : o == "distance" ? j.Distance * 6 : 1;
        }
    }
}
