/*
 * Holds a lose flag, a TypeFail and a BoostLibItem. The constructor sets all three. Each property
 * reads or writes its backing field with no checks, so any holder can change or null them later.
 */
using UnityEngine;

namespace DrasaVan
{
    public class TypeLose
    {
        private bool isLose;
        private TypeFail fail;
        private BoostLibItem boost;

        /// <summary>
        /// A null boost is stored as given and no combination of arguments is rejected.
        /// </summary>
        public TypeLose(bool isLose, TypeFail fail, BoostLibItem boost)
        {
            this.isLose = isLose;
            this.fail = fail;
            this.boost = boost;
        }

        public bool IsLose
        {
            get
            {
                return isLose;
            }

            set
            {
                isLose = value;
            }
        }

        public TypeFail Fail
        {
            get
            {
                return fail;
            }

            set
            {
                fail = value;
            }
        }

        public BoostLibItem Boost
        {
            get
            {
                return boost;
            }

            set
            {
                boost = value;
            }
        }
    }
}
