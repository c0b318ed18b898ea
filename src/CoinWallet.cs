/*
 * Counts coins either through a career-progress object or on its own, optionally saved under a
 * PlayerPrefs key.
 */
using System;
using UnityEngine;

namespace RalbeLor
{
    public sealed class CoinWallet
    {
        private readonly string preferenceKey;
        private readonly CareerProgress career;
        private int balance;

        public int Balance => career != null ? career.Coins : balance;

        public CoinWallet(CareerProgress progress)
        {
            career = progress ?? throw new ArgumentNullException(nameof(progress));
        }

        public CoinWallet(string key)
        {
            preferenceKey = key;
            // A null key keeps the balance in memory only, starting at 0. A negative stored value
            // loads as 0.
            balance = key == null ? 0 : Mathf.Max(0, PlayerPrefs.GetInt(key, 0));
        }

        public void Add(int coins)
        {
            if (coins <= 0)
                return;
            if (career != null)
            {
                career.AddCoins(coins);
                return;
            }
            // Adds in long and clamps, so 2147483600 plus 100 stays at int.MaxValue instead of
            // wrapping negative.
            balance = (int)Math.Min(int.MaxValue, (long)balance + coins);
            if (preferenceKey == null)
                return;
            PlayerPrefs.SetInt(preferenceKey, balance);
            PlayerPrefs.Save();
        }
    }
}
