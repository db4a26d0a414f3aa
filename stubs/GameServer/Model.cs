// Stand-in for the game server's data: the catalogue file, per-profile state, and depots and ferries read from the map files.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GameServer
{
    public class Catalogue
    {
        public string offset;
        public int startFunds, adValue, dayLength;
        public double fuelPrice;
        public List<Vehicle> vehicles = new List<Vehicle>();
        public List<Item> items = new List<Item>();
        public List<Cargo> cargo = new List<Cargo>();
        public List<Trailer> trailers = new List<Trailer>();
        public List<Product> iap = new List<Product>();
        public List<string> freeiap = new List<string>();
        public Challenge challenge;

        public static Catalogue Load(string path)
        {
            return JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(path), Server.JsonOptions);
        }
    }

    public class Vehicle { public int id, price, unlock; public string name, iap; public bool light; }
    // kind: engine, wheel, paint or accessory (type = AccessoryType index).
    public class Item { public int id, vehicle, type, price, unlock; public string kind, name, iap; }
    // type: the CargoType a depot sends (General 0, Liquid 1, Heavy 2).
    public class Cargo { public int id, weight, type; public string name; }
    public class Trailer { public int id, type; public string name; }
    public class Product { public string id, title, price, description; public int funds; public List<int> vehicles = new List<int>(), items = new List<int>(); }
    // start and length in seconds on the server clock; rewards [objective value, money].
    public class Challenge { public string objective; public double start, length; public List<Requirement> requirements = new List<Requirement>(); public List<int[]> rewards = new List<int[]>(); }
    // name "vehicle" or "cargo"; id is the vehicle or cargo id a job must have to count.
    public class Requirement { public string name, friendlyname; public int id; }

    public class Profile
    {
        public int Id, Funds, Jobs, StatSerial, Vehicle, ChallengeValue;
        public string UniqueId, Name, Device, SaveKey, Token, Save;
        public bool Rated, Password, ChallengePaid;
        public List<int> Items = new List<int>();
        public List<int[]> Vehicles = new List<int[]>(); // [id, jobs, mileage in metres]
        public List<string> Iap = new List<string>(), FreeIap = new List<string>();
        public Job Current;
        public Dictionary<string, List<Job>> Offers = new Dictionary<string, List<Job>>(); // by depot key

        public int[] GetVehicle(int id) { return Vehicles.Find(v => v[0] == id); }
    }

    public class Job
    {
        public int Id, CargoId, Weight, Light, Trailer, CargoType, Reward, Distance;
        public string Name = "";
        public Depot From, To;

        public List<object> Entry() { return new List<object> { Id, CargoId, Name, Weight, Light, Trailer, CargoType }; }
    }

    public class Depot
    {
        public string Key, Cell, Map, Name; // Key = Cell + Map, e.g. "9_7World.json"
        public int X, Y, Spawns, Regular, AvailableTrailers, ReceiveTrailers, AvailableCargo, ReceiveCargo;
        public bool International;
    }

    // A ferry map-change zone: in Cell of Map, leads to Spawn ("x_y IWDirection") on ToMap.
    public class Ferry { public string Map, Cell, ToMap, Spawn; public int X, Y, ToX, ToY; }
}
