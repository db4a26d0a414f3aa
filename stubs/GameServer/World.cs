// Stand-in for the game server's job endpoints: depots and ferries read from the map files,
// jobs offered per depot and profile, destinations, taking and finishing a job.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
    public partial class Server
    {
        // Map file: {"x_y": {"id", "assets": [[prefab, px, py, pz, rotY, custom], ...]}, ...}.
        private void LoadMaps(string folder)
        {
            if (folder == null || !Directory.Exists(folder)) return;
            foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                string map = Path.GetFileName(file);
                foreach (KeyValuePair<string, object> cell in (Dictionary<string, object>)Parse(File.ReadAllText(file)))
                {
                    int[] xy = Xy(cell.Key);
                    foreach (object o in Get(cell.Value as Dictionary<string, object>, "assets") as List<object> ?? new List<object>())
                    {
                        List<object> a = (List<object>)o;
                        object custom = a.Count > 5 ? a[5] : null;
                        if (Get(custom as Dictionary<string, object>, "CargoCenter") is List<object> c)
                        {
                            Func<int, int> n = i => i < c.Count ? Convert.ToInt32(c[i]) : 0;
                            Depots.Add(new Depot { Key = cell.Key + map, Cell = cell.Key, Map = map, X = xy[0], Y = xy[1],
                                Spawns = n(0), Name = c[1] as string, Regular = n(2), AvailableTrailers = n(3), ReceiveTrailers = n(4),
                                AvailableCargo = n(5), ReceiveCargo = n(6), International = n(7) == 1 });
                        }
                        else if (custom is List<object> l && l.Count == 2 && l[0] is string to && l[1] is string spawn)
                        {
                            int[] s = Xy(spawn.Split(' ')[0]);
                            Ferries.Add(new Ferry { Map = map, Cell = cell.Key, X = xy[0], Y = xy[1], ToMap = to, Spawn = spawn, ToX = s[0], ToY = s[1] });
                        }
                    }
                }
            }
        }

        private static int[] Xy(string key)
        {
            string[] s = key.Split('_');
            return new[] { int.Parse(s[0]), int.Parse(s[1]) };
        }

        private static int Distance(int x0, int y0, int x1, int y1)
        {
            return Math.Abs(x1 - x0) + Math.Abs(y1 - y0);
        }

        private Job NewJob(Depot d)
        {
            List<Cargo> cargo = Catalogue.cargo.Where(c => c.type == d.AvailableCargo).ToList();
            if (cargo.Count == 0) cargo = Catalogue.cargo;
            Cargo k = cargo[_rnd.Next(cargo.Count)];
            List<int> bits = Enumerable.Range(0, 30).Select(i => 1 << i).Where(b => (d.AvailableTrailers & b) != 0).ToList();
            if (d.Regular == 0) bits.Add(0); // light cargo goes without a trailer too
            return new Job { Id = ++_jobIds, CargoId = k.id, Name = k.name, Weight = k.weight, Light = d.Regular == 0 ? 1 : 0,
                Trailer = bits.Count == 0 ? 0 : bits[_rnd.Next(bits.Count)], CargoType = d.AvailableCargo, From = d };
        }

        // One entry per spawn; the last is a free parking spot (id 0) when there are two or more.
        private List<Job> Offers(Profile p, Depot d)
        {
            if (!p.Offers.TryGetValue(d.Key, out List<Job> list))
            {
                list = new List<Job>();
                for (int i = 0; i < d.Spawns; i++) list.Add(d.Spawns > 1 && i == d.Spawns - 1 ? new Job() : NewJob(d));
                p.Offers[d.Key] = list;
            }
            return list;
        }

        private Dictionary<string, object> JobList(Profile p, Dictionary<string, object> q)
        {
            Depot d = Depots.Find(x => x.Key == Str(q, "pu"));
            if (d == null) return Fail("errNoDepot");
            p.Vehicle = Int(q, "vehicleid");
            return Ok("jobs", Offers(p, d).Select(j => j.Entry()).ToList());
        }

        // Depots that take the job's cargo (and trailer), on this map or, from an international depot,
        // on a map a ferry of this map goes to; the distance runs through the nearest such ferry.
        private List<(Depot to, int dist, Ferry ferry)> Destinations(Depot from, Job j)
        {
            var list = new List<(Depot, int, Ferry)>();
            foreach (Depot d in Depots)
            {
                if (d == from || d.ReceiveCargo != j.CargoType || (j.Light == 0 && j.Trailer != 0 && (d.ReceiveTrailers & j.Trailer) == 0)) continue;
                if (d.Map == from.Map)
                {
                    list.Add((d, Distance(from.X, from.Y, d.X, d.Y), null));
                    continue;
                }
                Ferry f = from.International
                    ? Ferries.Where(x => x.Map == from.Map && x.ToMap == d.Map).OrderBy(x => Distance(from.X, from.Y, x.X, x.Y)).FirstOrDefault()
                    : null;
                if (f != null) list.Add((d, Distance(from.X, from.Y, f.X, f.Y) + Distance(f.ToX, f.ToY, d.X, d.Y), f));
            }
            return list;
        }

        private static int Reward(Job j, int dist)
        {
            return 100 + dist * 150 + j.Weight / 100;
        }

        // /jobdest/ lists the destinations [depot index, distance in cells, reward, name];
        // /takejob/ gives the job to the profile with the destination "destid".
        private Dictionary<string, object> JobDestination(Profile p, string ep, Dictionary<string, object> q)
        {
            int id = Int(q, "jobid");
            List<Job> offers = p.Offers.TryGetValue(Str(q, "cckey") ?? "", out List<Job> l) ? l : null;
            Job j = id == 0 || offers == null ? null : offers.Find(x => x.Id == id);
            if (j == null) return Fail("errNoJob");
            var dests = Destinations(j.From, j);
            if (ep == "jobdest")
            {
                return Ok("destinations", dests.Select(x => new List<object> { Depots.IndexOf(x.to), x.dist, Reward(j, x.dist), x.to.Name }).ToList());
            }
            var dest = dests.Find(x => Depots.IndexOf(x.to) == Int(q, "destid"));
            if (dest.to == null) return Fail("errNoDepot");
            j.To = dest.to;
            j.Distance = dest.dist;
            j.Reward = Reward(j, dest.dist);
            p.Current = j;
            offers[offers.IndexOf(j)] = NewJob(j.From);
            object target = dest.ferry == null ? dest.to.Cell
                : new List<string> { dest.ferry.Cell, dest.ferry.Spawn, dest.to.Cell, dest.to.Map };
            return Ok("jobid", j.Id, "destination", target);
        }

        private Dictionary<string, object> FinishJob(Profile p, int id)
        {
            Job j = p.Current;
            if (j == null || j.Id != id) return Fail("errNoJob");
            p.Current = null;
            // Deliveries to another map earn a tenth of the reward on top.
            int bonus = j.To.Map != j.From.Map ? j.Reward / 10 : 0;
            p.Funds += j.Reward + bonus;
            p.Jobs++;
            int[] v = p.GetVehicle(p.Vehicle);
            if (v != null) v[1]++;
            Unlock(p);
            Dictionary<string, object> r = Ok("reward", j.Reward, "bonus", bonus, "funds", p.Funds);
            if (ChallengeActive)
            {
                int change = ChallengeChange(p, j);
                p.ChallengeValue += change;
                r["challenge"] = new Dictionary<string, object> { { "objective", Catalogue.challenge.objective }, { "total", p.ChallengeValue }, { "change", change } };
            }
            return r;
        }
    }
}
