/*
 * Wraps System.Random to produce numbers in a range, line lengths and a sigmoid-shaped value. A
 * seed of 0 means an unseeded generator, and any other seed repeats the same sequence.
 */
using System;

public class RandomHelper
{
    #region Properties

    private Random RandomGenerator { get; set; }

	#endregion
	
	public RandomHelper(int seed = 0)
	{
		if (seed == 0)
		{
			RandomGenerator = new Random();
		}
		else
		{
			RandomGenerator = new Random(seed);
		}
	}

    #region Interface

    public int GetNumberFromTo(int minimumValue, int maximumValue)
    {
        return RandomGenerator.Next(minimumValue, maximumValue);
    }

    public int GetRandomLineLength(int averageLineLength, double maximumDeviation)
    {
        double x = RandomGenerator.Next(0, 1000)/1000d;
        // x lies in 0..0.999 and the root term in 0..1, so the length runs from 0 up to average
        // times deviation, truncated: x = 0 with average 8 and deviation 1.5 gives 12.
        int lineLength = (int)(Math.Sqrt((Math.Cos(x * 2 * Math.PI * Math.PI) + 1) / 2) * averageLineLength * maximumDeviation);
        return lineLength;
    }

    public double GetRandomSigmoid0To100LargeChanceOfLarge()
    {
        int randomDouble = GetNumberFromTo(0, 99);

        // The input is 0..98, so the result runs from 0 at 0 up to about 0.985 at 98.
        double result = ((1 / (1 + Math.Exp(-(randomDouble / 20d))) * 2 ) - 1);
        return result;
    }

    #endregion
}
