/*
 * Holds a chest's opened flag, amount and type.
 */
using System;
using UnityEngine;


namespace QualeVel.Parts
{
    public class Chest : IPart
    {
        public bool Opened = false;
        public int Amount = 1;
        public string Type = "Normal";
    }
}
