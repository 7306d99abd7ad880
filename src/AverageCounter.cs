/*
 * Keeps a moving average of the last N integer samples with a circular buffer and a running sum,
 * so each Update takes constant time. Update swaps the oldest slot for the new value and returns
 * the sum divided by N. After construction or Reset, the next Update first fills every slot with
 * its value, so the average starts at that value.
 */
namespace SyviRel
{
    /// <summary>
    /// Average counter.
    /// </summary>
    internal class AverageCounter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AverageCounter()
        {
            // The default window is 10 samples.
            this.myAverageCount = 10;

            this.myAverageArray = new int[this.myAverageCount];
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="AverageCount">Average count.</param>
        public AverageCounter(int AverageCount)
        {
            this.myAverageCount = AverageCount;

            this.myAverageArray = new int[this.myAverageCount];
        }

        /// <summary>
        /// Reset.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < this.myAverageCount; i++)
            {
                this.myAverageArray[i] = 0;
            }
            this.myAverageSum = 0;

            this.IsReset = true;
        }

        /// <summary>
        /// Add average data.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <returns>Average.</returns>
        public double Update(int value)
        {
            if (this.IsReset)
            {
                this.IsReset = false;
                this.myAverageSum = 0;
                for (int i = 0; i < this.myAverageCount; i++)
                {
                    // With N=10 and a first value of 5, the sum becomes 50; the regular step below
                    // then swaps 5 for 5 and returns 5.0.
                    this.myAverageArray[i] = value;
                    this.myAverageSum += value;
                }
            }
            // Taking out the value being overwritten before adding the new one keeps the sum equal
            // to the buffer's total.
            this.myAverageSum -= this.myAverageArray[this.myAverageArrayIndex];
            this.myAverageSum += value;
            this.myAverageArray[this.myAverageArrayIndex] = value;

            this.myAverageArrayIndex++;
            // The index wraps to 0 after slot N-1.
            if (this.myAverageArrayIndex >= this.myAverageCount)
            {
                this.myAverageArrayIndex = 0;
            }

            return ((double)this.myAverageSum / (double)this.myAverageCount);
        }

        /// <summary>
        /// Average array
        /// </summary>
        private int[] myAverageArray;

        /// <summary>
        /// Average sum.
        /// </summary>
        private long myAverageSum;

        /// <summary>
        /// Averaging array index.
        /// </summary>
        private int myAverageArrayIndex;

        /// <summary>
        /// Average count.
        /// </summary>
        private int myAverageCount = 1;

        /// <summary>
        /// This starts true so that the first Update seeds the buffer.
        /// </summary>
        private bool IsReset = true;
    }
}
