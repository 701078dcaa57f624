/*
 * Wraps one cached value with an expiry time and decides, on each check, whether it is still live.
 * Checks can push the expiry forward: extendable entries are always reported valid and restarted,
 * while sliding entries restart only while still valid. SecValid, the restart length, is set only
 * by the seconds-based constructor.
 */
using System;
using ObdaDor.Utils.Cache;

namespace ObdaDor.Utils.Cache
{
    class CacheObject
    {
        readonly object data;

        readonly double SecValid;

        DateTime validTill;

        readonly bool extenedable = false;

        readonly bool sliding = true;

        bool alreadyRaised = false;

        /// <summary>
        /// Chains to the DateTime constructor first and sets SecValid afterwards; e.g. 60 seconds
        /// created at time t expires at t+60 s.
        /// </summary>
        public CacheObject(object data, double validTillSeconds, bool extenedable, bool sliding)
            : this(data, DateTime.Now.AddSeconds(validTillSeconds), extenedable, sliding)
        {
            SecValid = validTillSeconds;
        }

        public CacheObject(object data, DateTime validTill, bool extenedable, bool sliding)
        {
            this.data = data;
            this.validTill = validTill;
            this.extenedable = extenedable;
            this.sliding = sliding;
        }

        public bool IsValid
        {
            get
            {
                bool isValid = validTill > DateTime.Now;
                if (extenedable)
                {
                    validTill = DateTime.Now.AddSeconds(SecValid);
                    isValid = true;
                }
                return isValid;
            }
        }

        public bool IsValidNow
        {
            get
            {
                bool isValid = validTill > DateTime.Now;
                if (isValid && sliding) //no reason to do it if isn't valid anymore
                    validTill = DateTime.Now.AddSeconds(SecValid);
                
                // Extendable overrides expiry, so even an expired entry is revived for another
                // SecValid seconds and reported valid.
                if (extenedable)
                {
                    validTill = DateTime.Now.AddSeconds(SecValid);
                    isValid = true;
                }
                return isValid; 
            }   
        }

        public bool Extenedable { get { return extenedable; } }

        public object Data { get { return data; } }

    }
}
