/*
 * Collects the distinct sql handles for each plan handle, which GetQueryPlanToSend then uses to
 * fetch plans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObdaDor.Utils;
using ObdaDor.Utils.Cache;
using ObdaDor.Agent.DAL;
using System.Data.SqlClient;
using ObdaDor.Agent.BO;

namespace ObdaDor.Agent.Module.Basic.MSSQL
{
    public  class MSSQLPlanHandles
    {
        protected Dictionary<string, List<string>> m_sqlplanhandle = new Dictionary<string, List<string>>();

        internal Dictionary<string, List<string>> SqlplanhandleDic
        {
            get
            {
                return this.m_sqlplanhandle;
            }
        }

        /// <summary>
        /// Counts plan handles, not sql handles: adding (s1,p1) and (s2,p1) gives 1.
        /// </summary>
        public int numofHandles
        {
            get
            {
                return this.m_sqlplanhandle.Count;
            }
        }

        /// <summary>
        /// A repeated pair is ignored, so reporting it again does not duplicate a handle.
        /// </summary>
        public void AddSqlPlanHandle(string sqlhandle, string planhandle)
        {
            if (!this.m_sqlplanhandle.ContainsKey(planhandle))
                this.m_sqlplanhandle.Add(planhandle,new List<string>());

            if (!this.m_sqlplanhandle[planhandle].Contains(sqlhandle))
                  this.m_sqlplanhandle[planhandle].Add(sqlhandle);
        }

    }
  
}
