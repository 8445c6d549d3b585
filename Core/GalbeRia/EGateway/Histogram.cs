using System;

namespace GalbeRia.EGateway
{
	/// <summary>
	/// Class that stores values in a histogram.
	/// </summary>
	public class Histogram
	{
		/// <summary>
		/// Minimum value that can be stored in the histogram.
		/// </summary>
		protected decimal mMinValue;

		/// <summary>
		/// Maximum value that can be stored in the histogram.
		/// </summary>
		protected decimal mMaxValue;

		/// <summary>
		/// Type of histogram to create.
		/// </summary>
		protected HistogramType mType;

		/// <summary>
		/// Array holding the bottom bucket values.
		/// </summary>
		protected decimal[] mBuckets;

		/// <summary>
		/// Array holding the counts in each bucket.
		/// </summary>
		protected uint[] mCounts;

		/// <summary>
		/// Constructor for the Histogram class that constructs the buckets using a number of buckets,
		/// and a min and max value.
		/// </summary>
		/// <param name="type">Type of histogram to create.</param>
		/// <param name="numBuckets">Number of buckets in the histogram.</param>
		/// <param name="minVal">Minimum value that can be stored in the histogram.</param>
		/// <param name="maxVal">Maximum value that can be stored in the histogram.</param>
		public Histogram(HistogramType type, int numBuckets, decimal minVal, decimal maxVal)
		{
			// CUSTOM cutoffs can only come from the array constructor.
			if (type == HistogramType.CUSTOM)
			{
				throw new ArgumentException("Histogram (type, numBuckets, min, max) constructor is not valid for custom histograms. Use Histogram (buckets) instead.");
			}

			// At least two cutoffs keep the EVEN divisor numBuckets - 1 at 1 or more.
			if (numBuckets < 2)
			{
				throw new ArgumentException(numBuckets.ToString() + " is not a valid number of cutoff values for creating a histogram. Need 2 or more values.");
			}

			mType = type;
			mMinValue = minVal;
			mMaxValue = maxVal;

			// allocate buckets and counts
			mBuckets = new decimal[numBuckets];
			decimal range = mMaxValue - mMinValue;

			switch (mType)
			{
				case HistogramType.EVEN:
				{
					// Example: min 0, max 100, 5 buckets gives step 25 and cutoffs 0, 25, 50, 75,
					// 100.
					decimal step = (range / (numBuckets - 1));
					decimal currVal = mMinValue;
					for (int i = 0; i < numBuckets; i++)
					{
						mBuckets[i] = currVal;
						currVal += step;
					}
					break;
				}

				case HistogramType.BOTTOMHEAVY:
				{
					// Fills from max downward, halving the step each time. Example: min 0, max
					// 100, 4 buckets gives 12.5, 25, 50, 100, so min itself is not a cutoff.
					decimal currVal = mMaxValue;
					decimal step = range * 0.5m;

					for (int i = (numBuckets - 1); i >= 0; i--)
					{
						mBuckets[i] = currVal;
						currVal -= step;
						step *= 0.5m;
					}
					break;
				}

				case HistogramType.TOPHEAVY:
				{
					// Example: min 0, max 100, 4 buckets gives 0, 50, 75, 87.5; the cutoffs close
					// in on max without reaching it.
					decimal currVal = mMinValue;
					decimal step = range * 0.5m;

					for (int i = 0; i < numBuckets; i++)
					{
						mBuckets[i] = currVal;
						currVal += step;
						step *= 0.5m;
					}
					break;
				}

			}

			// One count more than cutoffs; the last slot holds values above the highest cutoff.
			mCounts = new uint[numBuckets + 1];
		}

		/// <summary>
		/// Constructor for the Histogram class that takes the exact bucket values to use.
		/// </summary>
		/// <param name="buckets">Array of bottom bucket values.</param>
		public Histogram(decimal[] buckets)
		{
			if ((buckets == null) || (buckets.Length < 2))
			{
				throw new ArgumentException("Must specify at least two buckets");
			}

			this.mType = HistogramType.CUSTOM;
			// The caller's array is kept, not copied, so later changes to it move the cutoffs.
			// Ascending order is assumed but not checked.
			this.mBuckets = buckets;
			this.mCounts = new uint[NumBuckets + 1];
		}

		/// <value>Number of buckets in this Histogram.</value>
		public int NumBuckets
		{
			get
			{
				if (mBuckets == null)
				{
					return 0;
				}

				return mBuckets.Length;
			}
		}

		/// <summary>
		/// Adds a value to the histogram by incrementing the appropriate count.
		/// </summary>
		/// <param name="value">Value to add to the histogram.</param>
		public void AddValue(decimal value)
		{
			int numBuckets = this.NumBuckets;
			for (int i = 0; i < numBuckets; i++)
			{
				// First match wins, so count i holds values in (cutoff i-1, cutoff i]; a value
				// equal to a cutoff falls in that bucket, and count 0 also takes values below the
				// lowest cutoff.
				if (value <= mBuckets[i])
				{
					++mCounts[i];
					return;
				}
			}

			// value is greater than all buckets, so put it in the last bucket
			++mCounts[numBuckets];
		}

		/// <summary>
		/// Adds an array of values to the histogram.
		/// </summary>
		/// <param name="values">Value to add to the histogram.</param>
		public void AddValues(decimal[] values)
		{
			if (values != null)
			{
				foreach (decimal value in values)
				{
					AddValue(value);
				}
			}
		}

		/// <value>Array of bucket values.</value>
		public decimal[] Buckets
		{
			get { return mBuckets; }
		}

		/// <value>Array of values in each bucket.</value>
		public uint[] Counts
		{
			get { return mCounts; }
		}

		/// <summary>
		/// Returns a string containing the bucket cutoff values in this histogram.
		/// This is useful to find out what the cutoff values are for histograms that
		/// are constructed using the type, number, and range constructor.
		/// </summary>
		/// <returns>A string containing the bucket cutoff values.</returns>
		public string OutputBuckets()
		{
			string outString = "";
			foreach (decimal bucket in mBuckets)
			{
				outString += bucket + "\r\n";
			}
			return outString;
		}

		/// <summary>
		/// Return a string representation of the histogram. The bucket values and the values in the buckets
		/// are printed sequencially.
		/// </summary>
		/// <returns>A string containing the bucket cutoff values and values in each bucket.</returns>
		public override string ToString()
		{
			string outString = "";
			// Relies on at least one cutoff, which both constructors guarantee.
			outString += String.Format("<= {0}:\t\t{1}\r\n", mBuckets[0], mCounts[0]);
			for (int i = 1; i < NumBuckets; i++)
			{
				outString += String.Format("{0}...{1}:\t\t{2}\r\n", mBuckets[(i-1)], mBuckets[i], mCounts[i]);
			}
			outString += String.Format("> {0}:\t\t{1}\r\n", mBuckets[NumBuckets - 1], mCounts[NumBuckets]);
			return outString;
		}

	}
}
