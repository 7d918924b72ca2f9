/*
 * Turns a list of scrap entities into a serializable response by mapping each entity to a flat
 * ScrapUnitQueryResult through GetQueryResults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IDEA.TestRuns.DB
{
    [DataContract]
    public class ScrapUnitQueryResponse
    {
        [DataMember]
        public List<ScrapUnitQueryResult> MatchedScrapUnits { get; set; }

        public ScrapUnitQueryResponse()
        {
        }

        /// <summary>
        /// A null list throws; an empty list yields an empty MatchedScrapUnits rather than null.
        /// </summary>
        public ScrapUnitQueryResponse(List<Scrap> dbScrapUnits)
        {
            if (dbScrapUnits == null)
            {
                throw new ArgumentNullException(nameof(dbScrapUnits));
            }
            this.MatchedScrapUnits = GetQueryResults(dbScrapUnits);
        }

        /// <summary>
        /// Maps one-to-one and keeps input order; a null element makes the ScrapUnitQueryResult
        /// constructor throw ArgumentNullException.
        /// </summary>
        private static List<ScrapUnitQueryResult> GetQueryResults(List<Scrap> dbScrapUnits)
        {
            List<ScrapUnitQueryResult> output = new List<ScrapUnitQueryResult>();
            foreach (var item in dbScrapUnits)
            {
                output.Add(new ScrapUnitQueryResult(item));
            }
            return output;
        }
    }
}
