using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Eej.ee.s9api;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Api;
using Saxon.Hej.@event;
using Sequence = Saxon.Hej.om.Sequence;

    
namespace Saxon.Eej.ee.s9api
{

    /// <summary>
    /// This class holds information about the outcome of using a <see cref="SchemaValidator"/>
    /// to validate a document.
    /// <para/>This API is provisional, and may be withdrawn or subject to change in future releases.
    /// </summary>
    public class ValidationStatistics
    {
        
        /** 
         * Get the recipient that accepts notifications of component usage, for passing to applications
         * that populate validation statistics.
         *
         * @return a {@link ValidationStatistics} object that accepts information about component usage
         * during validation.
         */

        public ValidationStatisticsRecipient getRecipient()
        {
            // Created lazily and then reused, so every caller gets the same recipient.
            if (recipient == null)
            {
                recipient = new StatisticsCollector(this);
            }

            return recipient;
        }

        private class StatisticsCollector : ValidationStatisticsRecipient
        {
            public StatisticsCollector(ValidationStatistics outerInstance)
            {
                this.outerInstance = outerInstance;
            }

            private readonly ValidationStatistics outerInstance;

            /// <summary>
            /// Notify validation statistics.
            /// </summary>
            /// <param name="statistics"> a map holding use-counts for each schema component that was used during validation </param>
            public void notifyValidationStatistics(IDictionary<SchemaComponent, int> statistics)
            {
                // The list is not synchronized, so concurrent notifications need outside locking.
                outerInstance.collectedStats.Add(statistics);
            }
        }
        
        private ValidationStatisticsRecipient recipient;

        private readonly IList<IDictionary<SchemaComponent, int>> collectedStats = new List<IDictionary<SchemaComponent, int>>();
    }
}
