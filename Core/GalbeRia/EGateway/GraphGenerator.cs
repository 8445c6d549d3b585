using System;
using System.IO;

using System.Windows.Forms;
using System.Collections;

 
namespace GalbeRia.EGateway
{
	//////////////////////////////////////////////////////////////
	/// <summary>
	/// This class is used to generate graph data.  Multiple
	/// datasets can exist within this class, but each dataset
	/// must be separated individually.
	/// 
	/// EX: A sequential read test requires graphing the results
	/// of each read.  With this class, sequential read tests
	/// would be split into separate graphs, one for each read.
	/// 
	/// EX: A single write test requires graphing the results of
	/// a single write.  With this class, that write test only
	/// has a single graph associated with it.
	/// </summary>
	//////////////////////////////////////////////////////////////
    public class GraphGenerator
    {
        /// <summary>
        /// One ArrayList of boxed decimals per graph. Index i here matches name i in mNames.
        /// </summary>
        protected ArrayList     mRows;              // each row is an arraylist of results
        protected ArrayList     mNames;             // names of each row (graph)
        /// <summary>
        /// This is the target of the AddData overloads that take no index. CreateGraph moves it to
        /// the newest graph and ClearData resets it to 0.
        /// </summary>
        protected int           mCurrentRow;        // row to add data to
        protected string        mRowDelimiter;      // tab by default
        protected string        mColDelimiter;      // cr-lf by default
        protected bool          mIncludeSummary;    // whether or not to include summary data  
        /// <summary>
        /// Min and max span every graph, not one. The non-custom histograms use them as their
        /// range.
        /// </summary>
        protected decimal       mMinValue;
        protected decimal       mMaxValue;

        // Histogram data
        protected bool          mIncludeHistogram;
        /// <summary>
        /// Histogram cutoff values. The caller supplies them for CUSTOM histograms; for other types
        /// CreateBuckets fills them from a Histogram built over the current min and max.
        /// </summary>
        protected decimal[]     mHistogramBuckets;
        protected int           mNumHistogramBuckets;
        protected HistogramType mHistogramType;
        /// <summary>
        /// One histogram per graph, in the same order as mRows; CreateHistograms rebuilds it.
        /// </summary>
        protected Histogram[]   mHistograms;

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Default constructor
        /// </summary>
        //////////////////////////////////////////////////////////////
        public GraphGenerator()
        {
            mRowDelimiter = "\t";            
            mColDelimiter = "\r\n";
            mRows = new ArrayList();
            mNames = new ArrayList();
            mIncludeSummary = true;
            mIncludeHistogram = true;
            mHistogramType = HistogramType.EVEN;
            // These start at the opposite extremes so the first value added becomes both the min
            // and the max.
            mMinValue = decimal.MaxValue;
            mMaxValue = decimal.MinValue;
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Adds a value to the graph data
        /// </summary>
        /// <param name="number">the data to add to the graph</param>
        //////////////////////////////////////////////////////////////
        public void AddData(decimal number)
        {
            // With no graph yet, an unnamed one is created so the first value has a row to go in;
            // mCurrentRow is then 0.
            if(mRows.Count == 0) {
                CreateGraph();
            }
            AddData(number, mCurrentRow);
        }


        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Adds an array to the graph data
        /// </summary>
        /// <param name="numbers">the array of values to add</param>
        //////////////////////////////////////////////////////////////
        public void AddData(decimal[] numbers)
        {
            // A null array throws NullReferenceException. An empty array adds nothing and creates
            // no graph.
            foreach(decimal number in numbers) {
                AddData(number);
            }
        }


        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Adds data from another graph generator to this one.  The
        /// other graph generators data is copied to a new graph.
        /// </summary>
        /// <param name="other">the graph generator to get data from</param>
        //////////////////////////////////////////////////////////////
        public void AddData(GraphGenerator other)
        {
            // if there's no data to add, quit
            if(other == null || other.IsEmpty())
                return;

            // loop through each graph and add it to this
            int numGraphs = other.NumGraphs;

            // Each source graph becomes a new graph here. CreateGraph makes it current, so the
            // AddData below fills that graph, and afterwards the current graph is the last one
            // copied. An empty source graph still gets a named, empty copy, and min and max widen
            // to cover the copied values.
            for(int i = 0; i < numGraphs; i++) {
                // create a graph and give it the same name
                CreateGraph(other.GetName(i));

                // add the same data to this graph
                AddData(other.GetData(i));
            }
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Creates a new graph within the graph generator with the given name
        /// </summary>
        /// <param name="name">the name of the graph</param>
        /// <returns>the index of the newly created graph</returns>
        //////////////////////////////////////////////////////////////
        public int CreateGraph(string name)
        {
            // create a new row to store our data in
            ArrayList newRow = new ArrayList();

            // store the name of the graph
            mNames.Add(name);

            // add the new row the the graph data
            mRows.Add(newRow);

            // set the current row to the newly added row
            mCurrentRow = mRows.Count - 1;

            // return the current row ID
            return mCurrentRow;
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Create new graph without specifying a name
        /// </summary>
        //////////////////////////////////////////////////////////////
        public int CreateGraph()
        {
            // Unnamed graphs get an empty string, not null, which keeps mNames aligned with mRows.
            return CreateGraph("");
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Removes a graph from the generator
        /// </summary>
        /// <param name="index">the index of the graph to remove</param>
        //////////////////////////////////////////////////////////////
        public void RemoveGraph(int index)
        {
            // mNames and mRows share indexes, so a removal must happen at the same index in both
            // lists to keep later names matched to their data.
            if(index >= 0 && index < NumGraphs) {
                // remove the name at this position
                mNames.RemoveAt(index);
            }

            // remove the data at this position
            mRows.RemoveAt(index);
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Get the values from the specified index
        /// </summary>
        /// <param name="index">the index of the graph to get the data from</param>
        /// <returns>a decimal array of values</returns>
        //////////////////////////////////////////////////////////////
        public decimal[] GetData(int index)
        {
            // An out-of-range index returns null instead of throwing; ComputeSummary relies on
            // this to report a count of 0.
            if(index < 0 || index >= NumGraphs)
                return null;

            // get the data from the row
			ArrayList row = (ArrayList)mRows[index];
            // The result is a fresh array, so callers may change it without touching the stored
            // values.
            int numValues = row.Count;

            // copy the data into an array
            decimal[] nums = new decimal[numValues];
            // The unboxing cast holds because AddData(decimal, int) is the only place values enter
            // a row.
            for(int i = 0; i < numValues; i ++)
                nums[i] = (decimal)row[i];

            // return the array
            return nums;
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the values of the current graph.  Note that the current
        /// graph is the last graph created through the CreateGraph
        /// method, or 0 for the initial graph.
        /// </summary>
        /// <returns>a decimal array of values </returns>
        //////////////////////////////////////////////////////////////
        public decimal[] GetData()
        {
            // Before any graph exists, mCurrentRow and NumGraphs are both 0, so this returns null.
            return GetData(mCurrentRow);
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Allows for read-only access to the number of graphs contained
        /// within this generator
        /// </summary>
        //////////////////////////////////////////////////////////////
        public int NumGraphs
        {
            get 
            {
                // Counts rows; mNames holds one name per row, and ClearData and Clear keep the two
                // lists the same length.
                return mRows.Count;
            }
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Get the number of values that have been added to the specified
        /// graph
        /// </summary>
        /// <param name="index">the index of the graph</param>
        /// <returns>the number of values in the graph</returns>
        //////////////////////////////////////////////////////////////
        public int GetNumValues(int index)
        {
			// Unlike GetData there is no range check here, so a bad index throws
			// ArgumentOutOfRangeException from the ArrayList.
			ArrayList row = (ArrayList)mRows[index];
            return row.Count;
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Get the number of values that have been added to the current
        /// graph
        /// </summary>
        /// <returns>the number of values in the graph</returns>
        //////////////////////////////////////////////////////////////
        public int GetNumValues()
        {
            // Throws when no graph exists yet, because row 0 is then missing.
            return GetNumValues(mCurrentRow);
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Get the name of the specified graph
        /// </summary>
        /// <param name="index">the index of the graph</param>
        /// <returns>the name of the graph</returns>
        //////////////////////////////////////////////////////////////
        public string GetName(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside mNames.
            return (string)mNames[index];
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Set the name of the specified graph
        /// </summary>
        /// <param name="index">the index of the graph</param>
        /// <param name="name">the new name of the graph</param>
        //////////////////////////////////////////////////////////////
        public void SetName(int index, string name)
        {
            // index may equal NumGraphs; that one value appends a new graph instead of renaming.
            // Anything beyond it is ignored.
            if(index < 0 || index > NumGraphs)
                return;

            // if this is the next index, add it
            if(index == NumGraphs) {
                // CreateGraph already stores the name and makes this graph current; the assignment
                // below then writes the same slot again.
                CreateGraph(name);
            }

            // otherwise, just set the name
            mNames[index] = name;
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Adds a number to the data for the specified
        /// graph
        /// </summary>
        /// <param name="value">the value to add to the graph</param>
        /// <param name="index">the index of the graph</param>
        //////////////////////////////////////////////////////////////
        public void AddData(decimal value, int index)
        {
            // update the min and max values
            if(value > mMaxValue)
                mMaxValue = value;
            // Min and max are updated before the row lookup, so an invalid index still widens them
            // before the ArrayList throws.
            if(value < mMinValue)
                mMinValue = value;

            // add the data to the specified row
			ArrayList row = (ArrayList)mRows[index];
            // Values are stored boxed, in the order they were added.
            row.Add(value);
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Saves the data to the specified file.  All existing data 
        /// in the file will be overwritten by this call, so be careful
        /// </summary>
        /// <param name="fileName">the name of the file to save data to</param>
        //////////////////////////////////////////////////////////////
        public void SaveData(string fileName)
        {
			// StreamWriter throws DirectoryNotFoundException for a missing folder, hence the
			// directory step before opening the file.
			FilenameManipulator.CreateDirectoryPath(new FileInfo(fileName).DirectoryName);
            // create a writer...this will overwrite anything in the file, so be careful
            using(StreamWriter writer = new StreamWriter(fileName)) {
                // Whatever ToString returns becomes the whole file. StreamWriter(path) truncates
                // an existing file and writes UTF-8.
                writer.Write(this.ToString());
            }
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Returns true if the graph contains no data, false if it does
        /// </summary>
        /// <returns>true if the graph contains no data, false if it does</returns>
        //////////////////////////////////////////////////////////////
        public bool IsEmpty()
        {
            // Empty means no graphs at all; a graph holding zero values still counts as not empty.
            return (mRows.Count == 0);
        }
       


        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Removes all data from the graph generator.  This method
        /// does not remove any of the graphs from the generator, but
        /// clears all the data contained within the generator.
        /// </summary>
        //////////////////////////////////////////////////////////////
        public void ClearData()
        {
            // clear the data of each graph, keeping the graphs themselves
            foreach (ArrayList row in mRows)
            {
                row.Clear();
            }

            // reset the current row value
            mCurrentRow = 0;

            // reset the min and max values
            mMinValue = decimal.MaxValue;
            // Reset to the extremes so the next value sets both afresh.
            mMaxValue = decimal.MinValue;

            // destroy the buckets
            mHistogramBuckets = null;
            // Custom cutoffs are dropped too, but HistoType is kept. With CUSTOM still set,
            // CreateBuckets throws until cutoffs are given again.
            mHistograms = null;
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Removes all data and deletes all graphs from the generator
        /// </summary>
        //////////////////////////////////////////////////////////////
        public void Clear()
        {
            ClearData();
            // The graphs and their names go too; ClearData alone keeps them.
            mRows.Clear();
            mNames.Clear();           
            
        }




        //////////////////////////////////////////////
        /// HISTOGRAM FUNCTIONS
        //////////////////////////////////////////////

        public void IncludeHistogram(decimal[] cutoffs)
        {
            // At least one cutoff is required, because the CUSTOM bucket count is taken from the
            // array length.
            if (cutoffs == null || cutoffs.Length == 0)
            {
                throw new System.ArgumentException("Error: attempted to manually create a histogram without specifying any cutoff values");
            }//endif
            mIncludeHistogram = true;
            // The caller's array is kept by reference, so later changes to it alter the cutoffs.
            mHistogramBuckets = cutoffs;
            
            mHistogramType = HistogramType.CUSTOM;
            mNumHistogramBuckets = cutoffs.Length;
        }

        /// <summary>
        /// Sets up a non-custom histogram, and numBuckets must be positive. Passing CUSTOM here
        /// sets no cutoffs, so CreateBuckets throws unless cutoffs were set earlier.
        /// </summary>
        public void IncludeHistogram(HistogramType type, int numBuckets)
        {
            if (numBuckets <= 0)
            {
                throw new System.ArgumentException("Error: attempted to automatically create a histogram without any cutoff values");
            }//endif
            // Any existing cutoffs are left as they are.
            mIncludeHistogram = true;
            mNumHistogramBuckets = numBuckets;
            mHistogramType = type;
            
        }

        /// <summary>
        /// Only clears the flag; type, count and cutoffs keep their values.
        /// </summary>
        public void ExcludeHistogram()
        {
            mIncludeHistogram = false;
        }


        //////////////////////////////////////////////////////////////
        /// <summary>
        /// This boolean property is used to indicate whether or not
        /// summary data is to be included in the graph generator output.
        /// </summary>
        //////////////////////////////////////////////////////////////
        public bool IncludeSummary
        {
            get { 
                return mIncludeSummary; 
            }
            set {
                mIncludeSummary = value; 
            }
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// This enumerated property is used to indicate how histogram
        /// data should be calculated the next time ComputeHistogram is
        /// called.  If HistogramType = CUSTOM, the histogram is computed
        /// based on cutoff values given in the HistogramBuckets property
        /// 
        /// Otherwise, the histogram is evenly computed against the MinValue
        /// and MaxValue properties.  The number of buckets can be specified
        /// using the NumHistogramBuckets property.
        /// 
        /// NOTE: A total of 10 buckets are created by using the cutoff
        /// values: 1,2,3,4,5,6,7,8,9
        /// 
        /// Bucket 1  - all values less than 1
        /// Bucket 2 - all values greater than 1, less than 2
        /// ... and so on
        /// Bucket 10 - all values greater than 9
        /// </summary>
        //////////////////////////////////////////////////////////////
        public HistogramType HistoType
        {
            get {
                return mHistogramType;
            }
            set {
                mHistogramType = value;
            }
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// For users that have created a custom type histogram, this
        /// property allows users to specify a decimal array that specifies
        /// histogram cutoff values.  Then each time ComputeHistogram is
        /// called, this cutoff data will be used rather than requiring
        /// users to call ComputeHistogram(decimal[] cutoffValues) each time
        /// they recalculate the histogram
        /// </summary>
        //////////////////////////////////////////////////////////////
        public decimal[] HistogramBuckets
        {
            get {
                return mHistogramBuckets;
            }
            set {
                // Not checked here. A null value while HistoType is CUSTOM makes CreateBuckets
                // throw.
                mHistogramBuckets = value; 
            }
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// This data member specifies the number of histogram buckets
        /// to use the next time ComputeHistogram is called, provided
        /// HistogramType is not CUSTOM.
        /// </summary>
        //////////////////////////////////////////////////////////////
        public int NumHistogramBuckets
        {
            get {
                return mNumHistogramBuckets;
            }
            set {
                // Unlike IncludeHistogram, there is no positivity check here. The value is ignored
                // for CUSTOM, where CreateBuckets takes the count from the cutoffs.
                mNumHistogramBuckets = value;
            }
        }


        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Loops through each graph and creates a histogram for each graph,
        /// using that graph's data.  This method ONLY CREATES a histogram, but 
        /// does not summarize it
        /// </summary>
        //////////////////////////////////////////////////////////////
        protected void CreateHistograms()
        {
            // With no graphs, mHistograms is left as it was.
            if(IsEmpty())
                return;

            int numHistograms = mRows.Count;
            // Rebuilt from scratch on each call, one histogram per graph in row order.
            mHistograms = new Histogram[numHistograms];

            // foreach graph, create a histogram and add its data
            for(int i = 0; i < numHistograms; i++) {
                // create a histogram of the specified type/numbuckets/cutoffs
                if(mHistogramType == HistogramType.CUSTOM) {
                    mHistograms[i] = new Histogram(mHistogramBuckets);
                } else {
                    // Every non-custom histogram uses the same min and max taken across all
                    // graphs, so their buckets line up from graph to graph.
                    mHistograms[i] = new Histogram(mHistogramType, mNumHistogramBuckets, mMinValue, mMaxValue);
                }                

                // add the data to it
                mHistograms[i].AddValues(GetData(i));
            }
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Create the buckets for storing histogram data for this graph
        /// generator
        /// </summary>
        //////////////////////////////////////////////////////////////
        protected void CreateBuckets()
        {
            // CUSTOM needs cutoffs, and its bucket count is derived from them, overriding
            // NumHistogramBuckets.
            if(mHistogramType == HistogramType.CUSTOM) {
                if(mHistogramBuckets == null) {
                    throw new Exception("Error: attempted to create a custom histogram without specifying any cutoff values");
                }
                mNumHistogramBuckets = mHistogramBuckets.Length;
            } else {
                // create the histogram, but don't add any data to it
                Histogram histogram = new Histogram(mHistogramType, mNumHistogramBuckets, mMinValue, mMaxValue);

                // store the cutoff values
                mHistogramBuckets = histogram.Buckets;
            }
        }


        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Computes the summary for each graph.
        /// Each summary holds:
        /// 
        /// Number of values
        /// Minimum value
        /// Maximum value
        /// Average value
        /// Standard deviation
        /// </summary>
        //////////////////////////////////////////////////////////////
        protected SummaryData[] ComputeSummary()
        {
            // One summary per graph, in graph order.
            int numGraphs = mRows.Count;
            SummaryData[] summaries = new SummaryData[numGraphs];

            // compute a summary for each graph
            for(int i = 0; i < numGraphs; i++) {
                summaries[i] = ComputeSummary(i);
            }

            return summaries;
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// Summarize data within the given index.  Returns the summarized
        /// data.  This method does not modify any internal values.
        /// </summary>
        /// <param name="index">the index to get summarize</param>
        /// <returns>the summary for the graph</returns>
        //////////////////////////////////////////////////////////////
        protected SummaryData ComputeSummary(int index)
        {
            decimal[] values = GetData(index);
			
            // A null array from GetData counts as 0 values, and the same null is passed on to the
            // MathUtils calls.
            return new SummaryData((values != null)? values.Length : 0, 
                                    MathUtils.Min(values), MathUtils.Max(values),
                                    MathUtils.Average(values), MathUtils.StDev(values));	
        }

        //////////////////////////////////////////////////////////////
        /// <summary>
        /// The text SaveData writes: each graph's name and values on one line, then, when
        /// included, each graph's summary (count, min, max, average, standard deviation) and
        /// histogram. Values are separated by the row delimiter and lines end with the column
        /// delimiter.
        /// </summary>
        //////////////////////////////////////////////////////////////
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < mRows.Count; i++)
            {
                sb.Append(GetName(i));
                foreach (decimal value in GetData(i))
                {
                    sb.Append(mRowDelimiter).Append(value);
                }
                sb.Append(mColDelimiter);
            }

            if (mIncludeSummary && !IsEmpty())
            {
                sb.Append(mColDelimiter).Append(string.Join(mRowDelimiter, "Summary", "Count", "Min", "Max", "Average", "StDev")).Append(mColDelimiter);
                SummaryData[] summaries = ComputeSummary();
                for (int i = 0; i < summaries.Length; i++)
                {
                    SummaryData summary = summaries[i];
                    sb.Append(string.Join(mRowDelimiter, GetName(i), summary.count, summary.min, summary.max, summary.avg, summary.stdev)).Append(mColDelimiter);
                }
            }

            // A histogram needs two or more buckets (or custom cutoffs) and values to range over;
            // min above max means no values, and a graph with none gets no histogram.
            int numBuckets = mHistogramType == HistogramType.CUSTOM ? (mHistogramBuckets == null ? 0 : mHistogramBuckets.Length) : mNumHistogramBuckets;
            if (mIncludeHistogram && !IsEmpty() && numBuckets >= 2 && mMinValue <= mMaxValue)
            {
                CreateBuckets();
                CreateHistograms();
                for (int i = 0; i < mHistograms.Length; i++)
                {
                    if (GetNumValues(i) == 0)
                        continue;
                    sb.Append(mColDelimiter).Append("Histogram").Append(mRowDelimiter).Append(GetName(i)).Append(mColDelimiter);
                    sb.Append(mHistograms[i].ToString());
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// A snapshot of one graph's statistics.
    /// </summary>
    public struct SummaryData 
    {
        public int      count;
        public decimal  min;
        public decimal  max;
        public decimal  avg;
        public decimal  stdev;

        public SummaryData(int Count, decimal Min, decimal Max, decimal Avg, decimal StDev) {
            count = Count;
            min = Min;
            max = Max;
            avg = Avg;
            stdev = StDev;
        }

        /// <summary>
        /// This is the number of statistic fields above; change it together with them.
        /// </summary>
        public static int numElements = 5;
    }
}
