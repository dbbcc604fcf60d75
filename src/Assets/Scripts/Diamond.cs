/*
 * Models a diamond balance as three separately tracked parts, purchased, free and virtual, whose
 * sum is Value. The factories build a balance holding only one kind. Arithmetic adds part by part
 * but subtracts by taking from purchased first, then free, then virtual.
 */
using UnityEngine;
using System;
using UniRx;

public struct Diamond : ICurrency<int>
{
    int purchasedAmount;
    int freeAmount;
    int virtualAmount;

    public Diamond(int purchasedAmount, int freeAmount, int virtualAmount)
    {
        this.purchasedAmount = purchasedAmount;
        this.freeAmount = freeAmount;
        this.virtualAmount = virtualAmount;
    }

    public int Value { get { return this.purchasedAmount + this.freeAmount + virtualAmount; } }

    public int PurchasedAmount { get { return this.purchasedAmount; } }
    public int FreeAmount { get { return this.freeAmount; } }
    public int VirtualAmount { get { return this.virtualAmount; } }

    public struct PurchasedDiamondFactory : ICurrencyFactory<int, Diamond>
    {
        public Diamond CreateCurrency(int amount) { return Diamond.CreatePurchasedDiamonds(amount); }
    }

    public struct FreeDiamondFactory : ICurrencyFactory<int, Diamond>
    {
        public Diamond CreateCurrency(int freeAmount) { return Diamond.CreateFreeDiamonds(freeAmount); }
    }

    public static Diamond CreatePurchasedDiamonds(int amount)
    {
        return new Diamond() { purchasedAmount = amount };
    }

    public static Diamond CreateFreeDiamonds(int amount)
    {
        return new Diamond() { freeAmount = amount };
    }

    public static Diamond CreateVirtualDiamonds(int amount)
    {
        return new Diamond() { virtualAmount = amount };
    }

    public class Arithmetic : ICurrencyArithmetic<Diamond>
    {
        public Diamond Add(Diamond x, Diamond y)
        {
            return new Diamond()
            {
                purchasedAmount = x.purchasedAmount + y.purchasedAmount,
                freeAmount = x.freeAmount + y.freeAmount,
                virtualAmount = x.virtualAmount + y.virtualAmount,
            };
        }

        /// <summary>
        /// Only the total of y matters, not its split. Example: x holds 30 purchased and 20 free
        /// and y totals 40; purchased drops to 0 leaving 10 to take, free becomes 10, and the
        /// result is 0/10/0. Any amount beyond purchased and free comes off virtual.
        /// </summary>
        public Diamond Substract(Diamond x, Diamond y)
        {
            var remain = x;
            var decValue = y.Value;
            // A negative total yields an empty balance instead of adding.
            if (decValue < 0)
            {
                return Diamond.CreatePurchasedDiamonds(0);
            }

            // The comparison is strict, so an equal amount falls through, zeroing purchased and
            // leaving 0 to subtract further.
            if (decValue < remain.purchasedAmount)
            {
                remain.purchasedAmount -= decValue;
                return remain;
            }
            if (remain.purchasedAmount > 0)
            {
                decValue -= remain.purchasedAmount;
                remain.purchasedAmount = 0;
            }

            if (decValue < remain.freeAmount)
            {
                remain.freeAmount -= decValue;
                return remain;
            }
            if (remain.freeAmount > 0)
            {
                decValue -= remain.freeAmount;
                remain.freeAmount = 0;
            }
            remain.virtualAmount -= decValue;
            return remain;
        }
        /// <summary>
        /// Compares totals only, so balances with different splits but the same sum compare equal.
        /// </summary>
        public int Compare(Diamond x, Diamond y) { return x.Value.CompareTo(y.Value); }
    }
}
