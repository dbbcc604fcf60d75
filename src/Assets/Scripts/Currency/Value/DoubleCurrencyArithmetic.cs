/*
 * Plain double arithmetic; Compare uses double.CompareTo, so NaN sorts below every number and
 * equals itself.
 */
using System;
using UnityEngine;

public class DoubleCurrencyArithmetic : ICurrencyArithmetic<double>
{
    public double Add(double x, double y)
    {
        return x + y;
    }
    public double Substract(double x, double y)
    {
        return x - y;
    }
    public int Compare(double x, double y)
    {
        return x.CompareTo(y);
    }
}
