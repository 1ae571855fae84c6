using System;
using Prime;
using Prime.Manager;
using UnityEngine;
using Wintellect.PowerCollections;


namespace QualeVel.Parts
{
    public class Chest : IPart
    {
        public bool Opened = false;
        public int Amount = 1;
        public string Type = "Normal";
    }
}
