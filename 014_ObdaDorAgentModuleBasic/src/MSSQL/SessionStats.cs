/*
 * Holds the figures gathered for one SQL handle: its database and creation time, Sum_ and First_
 * values of execution, CPU, IO, duration, open transactions and blocking, and the sessions seen
 * under it keyed by string. The data-contract serializer writes every member. The XML serializer
 * writes only Sql_Handle, Creation_Time, Sum_Blocking and sessionList, because all other members
 * carry XmlIgnore. SQLHandleSession is the value type of both the dictionary and the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web.Caching;
using System.Xml.Serialization;

namespace ObdaDor.Agent.Module.Basic.MSSQL
{
    [DataContract]
    [KnownType(typeof(SQLHandleSession))]
    public class SessionStats
    {
        /// <summary>
        /// Sessions start empty, so sessionList never fails on a new instance.
        /// </summary>
        public SessionStats()
        {
            // The data-contract serializer creates instances without running this constructor, so
            // after deserialization sessions holds only what the data carried.
            sessions = new Dictionary<string, SQLHandleSession>();
        }

        [DataMember]
        public string Sql_Handle { get; set; }
        [XmlIgnore]
        [DataMember]
        public string Db_Name { get; set; }
        [DataMember]
        public DateTime Creation_Time { get; set; }
        /// <summary>
        /// Sums are int except Sum_Blocking, which is long; among the First_ values, open
        /// transactions, blocked and blocking are long.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        public int Sum_Execution_Count { get; set; }
        [XmlIgnore]
        [DataMember]
        public int Sum_Total_Cpu { get; set; }
        [XmlIgnore]
        [DataMember]
        public int Sum_Total_Logical_io { get; set; }
        [XmlIgnore]
        [DataMember]
        public int Sum_Total_Physical_io { get; set; }
        [XmlIgnore]
        [DataMember]
        public int Sum_Total_Io { get; set; }
        [XmlIgnore]
        [DataMember]
        public int Sum_Total_Duration { get; set; }
        [XmlIgnore]
        [DataMember]
        public int Sum_open_Tran { get; set; }
        [XmlIgnore]
        [DataMember]
        public int Sum_Blocked { get; set; }
        /// <summary>
        /// Sum_Blocking is the only sum that XML serialization keeps.
        /// </summary>
        [DataMember]
        public long Sum_Blocking { get; set; }
        [XmlIgnore]
        [DataMember]
        public int First_Execution_Count { get; set; }
        [XmlIgnore]
        [DataMember]
        public int First_Total_Cpu { get; set; }
        [XmlIgnore]
        [DataMember]
        public int First_Total_Logical_io { get; set; }
        [XmlIgnore]
        [DataMember]
        public int First_Total_Physical_io { get; set; }
        [XmlIgnore]
        [DataMember]
        public int First_Total_Io { get; set; }
        [XmlIgnore]
        [DataMember]
        public int First_Total_Duration { get; set; }
        [XmlIgnore]
        [DataMember]
        public long First_open_Tran { get; set; }
        [XmlIgnore]
        [DataMember]
        public long First_Blocked { get; set; }
        [XmlIgnore]
        [DataMember]
        public long First_Blocking { get; set; }
        /// <summary>
        /// Kept out of XML serialization; the list form carries the sessions in XML.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        public Dictionary<string, SQLHandleSession> sessions { get; set; }
        /// <summary>
        /// Built from the sessions dictionary on every read. The serializer writes it; on read the
        /// sessions member restores what it holds, so the setter keeps nothing.
        /// </summary>
        [DataMember]
        public List<SQLHandleSession> sessionList
        {
            // Each read returns a new list, so adding to or removing from it leaves sessions
            // unchanged; changes must go through the dictionary.
            get { return sessions.Values.ToList(); }
            private set { }
        }
    }

    /// <summary>
    /// One entry of SessionStats.sessions. It carries the identifying texts plus three int
    /// counters, and no member is XmlIgnore, so both serializers write all of them.
    /// </summary>
    [DataContract]
    public class SQLHandleSession
    {
        [DataMember]
        public string LoginName { get; set; }
        [DataMember]
        public string Program { get; set; }
        [DataMember]
        public string HostName { get; set; }
        [DataMember]
        public string HostProcess { get; set; }
        [DataMember]
        public string DBname { get; set; }
        [DataMember]
        public int Count { get; set; }
        [DataMember]
        public int blocked { get; set; }
        [DataMember]
        public int blocking { get; set; }
    }
}
