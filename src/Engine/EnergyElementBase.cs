/*
 * Abstract root for scenario elements: it holds the ID and label fixed at construction and
 * requires each subclass to write itself to a binary stream through Save.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    using System.IO;

    public abstract class EnergyElementBase
    {
        #region Fields (2) 

        private int m_elementID;
        private string m_elementLabel;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// ID and label are stored as given, with no checks for null or duplicates.
        /// </summary>
        public EnergyElementBase(int elementID, string elementLabel)
        {
            m_elementID = elementID;
            m_elementLabel = elementLabel;
        }

        #endregion Constructors 

        #region Properties (2) 

        public int ElementID
        {
            get { return m_elementID; }
        }
        
        public string ElementLabel
        {
            get { return m_elementLabel; }
        }

        #endregion Properties 

        #region Methods (1) 

        // Public Methods (1) 

        public abstract void Save(BinaryWriter binaryWriter);

        #endregion Methods 
    }
}
