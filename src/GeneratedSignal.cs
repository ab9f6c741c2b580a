/*
 * Provides a small in-memory IISignal whose usable state is a short name and a bit length, both
 * set by the caller, plus fixed answers for coding and default value. The data-type-policy and
 * transformation members are plain auto-properties. Every other interface member throws
 * NotImplementedException on access, so code handling these signals may use only the members that
 * return values.
 */
using System;
using System.Collections.Generic;
using dSPACE.Common.BusData.Model.Interfaces;


namespace SynoBex
{
    // HINWEIS: Die Codegenerierung des EVROLIA-Importers behandelt auch Properties, die mit geschwungenen Klammern ({}) geklammert sind, als Properties.
    // Bei nachfolgend geklammerten Properties handelt es sich um selber von Hand implementierte Interfaceklammern.
    
    public class GeneratedSignal : IISignal
    {
        /// <summary>
        /// Backing field for BitLength; a value of zero or below counts as not set.
        /// </summary>
        private long m_BitLength;

        #region Properties (Interface IDataTypePolicyEx)

        /// <summary>
        /// A get-only auto-property with no initializer, so it always reports false, whatever
        /// DataTypePolicy holds.
        /// </summary>
        public bool DataTypePolicy_isSet { get; }
        public EDataTypePolicy DataTypePolicy { get; set; }

        #endregion

        #region Properties (Interface IDataTransformationSupportedEx)

        /// <summary>
        /// A plain auto-property that stores whatever is assigned, null included.
        /// </summary>
        public IDataTransformation DataTransformation { get; set; }
        /// <summary>
        /// Get-only and never assigned in this class, so it returns null.
        /// </summary>
        public IList<ITransformationISignalProps> TransformationISignalProps { get; }

        #endregion

        #region Properties (Interface IISignal)

        /// <summary>
        /// Stores any value without checks; negative values are kept and only affect
        /// BitLength_isSet.
        /// </summary>
        public long BitLength
        {
            get
            {
                return m_BitLength; 
            }
            set
            {
                m_BitLength = value;
            }
        }
        /// <summary>
        /// Reports set only for a positive length; for example, 8 is set, while 0 or -1 is not.
        /// </summary>
        public bool BitLength_isSet => m_BitLength > 0;

        public ICoding Coding
        {
            get
            {
                // Always null, and the setter throws, so no coding can be attached to this signal.
                return null; // nur bei Little-Endian festes Byteorder und ohne Angabe weil Littel Endian
            }
            set
            {                
                throw new NotImplementedException(); 
            } 
        }
        public object DefaultValue
        {
            get
            {
                return 0; // kein DefaultValue = 0
            }
            set
            {
                throw new NotImplementedException(); 
            } // not implemented
             
        }

        /// <summary>
        /// Always true, so callers see a default value as present; it is the constant 0, a boxed
        /// int.
        /// </summary>
        public bool DefaultValue_isSet => true;

        public ECUSendingBehaviorStruct[] ECUSendingBehaviors
        { 
            get
            { 
                throw new NotImplementedException(); 
            } 
            set { throw new NotImplementedException(); } // not implemented 
        }

        public bool ECUSendingBehaviors_isSet { get { throw new NotImplementedException(); } } // not implemented

        public IList<IISignalGroup> ISignalGroups
        {
            get { throw new NotImplementedException(); } // not implemented
        }

        public IList<IOrderedSignal> OrderedSignals
        {
            get { throw new NotImplementedException(); } // not implemented
        }

        public uint Priority
        {
            get { throw new NotImplementedException(); } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        public bool Priority_isSet { get { throw new NotImplementedException(); } }

        public SignalTypeStruct SignalType
        {
            get { throw new NotImplementedException(); } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        public bool SignalType_isSet { get { throw new NotImplementedException(); } }

        public ISystemSignal SystemSignal
        {
            get
            {                
                throw new NotImplementedException(); 
            } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        #endregion
                
        #region Properties (Interface IISignalBase)
        public IList<ICustomAttribute> CustomAttributes
        {
            get { throw new NotImplementedException(); } // not implemented            
        }

        /// <summary>
        /// Explicit implementation for IISignal: a caller holding the object through an IISignal
        /// reference reaches this member instead of the public DefaultValue. It also returns a
        /// boxed 0, and its setter throws.
        /// </summary>
        object IISignal.DefaultValue
        {
            get
            {                
                return 0;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Properties (Interface IPackageableElement)

        public IPackage ParentPackage
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        #endregion

        #region Properties (Interface ISignal)
        public bool IsArrayType
        {
            get { throw new NotImplementedException(); } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        public bool IsArrayType_isSet { get { throw new NotImplementedException(); } }

        public IList<IISignalTriggering> ISignalTriggerings
        {
            get { throw new NotImplementedException(); } // not implemented            
        }

        public IList<ISignalInstance> SignalInstances
        {
            get { throw new NotImplementedException(); } // not implemented            
        }

        #endregion

        #region Properties (Interface IRevisedElement)

        public RevisionStruct[] ElementRevisions
        {
            get { throw new NotImplementedException(); } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        public bool ElementRevisions_isSet { get { throw new NotImplementedException(); } }

        public string ProductRef
        {
            get { throw new NotImplementedException(); } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        public bool ProductRef_isSet { get { throw new NotImplementedException(); } }

        #endregion

        #region Properties (Interface INamedElement)

        public DescriptionStruct[] Description
        {
            get { throw new NotImplementedException(); } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        public bool Description_isSet { get { throw new NotImplementedException(); } }

        /// <summary>
        /// Starts empty, so ShortName_isSet is false until a name is assigned.
        /// </summary>
        private string m_ShortName = string.Empty;
        public string ShortName
        {
            get { return m_ShortName; }
            set { m_ShortName = value; }
        }
        /// <summary>
        /// Set only for a non-null, non-empty name; a name made only of spaces still counts as set.
        /// </summary>
        public bool ShortName_isSet { get { return ShortName != null && ShortName != string.Empty; } }

        #endregion

        #region Properties (Interface IBusEntity)

        public string ID
        {
            get { throw new NotImplementedException(); } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        public bool IsAutoGenerated
        {
            get { throw new NotImplementedException(); } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        #endregion

        #region Properties (Interface IRevisedElement)

        public IAdminData AdminData
        {
            get { throw new NotImplementedException(); } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        public LongNameStruct[] LongName
        {
            get { throw new NotImplementedException(); } // not implemented
            set { throw new NotImplementedException(); } // not implemented
        }

        public bool LongName_isSet { get { throw new NotImplementedException(); } } // not implemented

        #endregion
    }
}
