using System;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class encapsulates all the necessary information for querying the accounting database.
    /// </summary>
    [Serializable]
    public sealed class AccountingQueryRequest
    {
        /// <summary>
        /// The query mode.
        /// </summary>
        private QueryMode _mode;

        /// <summary>
        /// The identifier of the collection of results. 
        /// </summary> 
        private string _unitId;

        /// <summary>
        /// Gets the requested page number.
        /// </summary>
        public int PageNumber
        {
            get
            {
                // This is 0 unless set by a constructor. The single-unit and period constructors
                // leave it at 0.
                return _fetchPageNumber;
            }
        }

        /// <summary>
        /// Gets the query result size.
        /// </summary>
        public int FetchSize
        {
            get
            {
                return _fetchSize;
            }
        }

        /// <summary>
        ///Gets the query mode.
        /// </summary>
        public QueryMode Mode
        {
            get
            {
                return _mode;
            }
        }

        /// <summary>
        ///Gets the query Work Unit Id.
        /// </summary>
        public string UnitId
        {
            get
            {
                return _unitId;
            }
        }

        private DateTime fromDate;

        /// <summary>
        ///Gets or sets the start of the query period.
        /// </summary>
        public DateTime FromDate
        {
            get
            {
                return fromDate;
            }
            set
            {
                fromDate = value;
            }
        }

        private DateTime toDate;

        /// <summary>
        ///Gets or sets the end of the query period.
        /// </summary>
        public DateTime ToDate
        {
            get
            {
                return toDate;
            }
            set
            {
                toDate = value;
            }
        }

        /// <summary>
        /// Defaults of page 0 and size 1 apply to the period constructor, which sets neither value.
        /// </summary>
        private int _fetchPageNumber = 0;
        private int _fetchSize = 1;


        /// <summary>
        /// Constructs the QueryRequest object of queying by Work Unit Id, the fetch size is 1.
        /// </summary>
        /// <param name="unitId">The Work Unit Id</param>
        public AccountingQueryRequest(string unitId)
        {
            _unitId = unitId;
            // Single-unit mode always fetches one record.
            _mode = QueryMode.SINGLE_UNIT;
            _fetchSize = 1;
        }

        /// <summary>
        /// Constructs the QueryRequest object given Work Unit id, mode, result size and page number
        /// </summary>
        /// <param name="unitId">The Work Unit Id</param>
        /// <param name="mode">Query mode: Associae with User or Application or Resource or Single Unit.</param>
        /// <param name="fetchSize">The total result size.</param>
        /// <param name="pageNumber">The requested page number.</param>
        public AccountingQueryRequest(string unitId, QueryMode mode, int fetchSize, int pageNumber)
        {
            _unitId = unitId;
            _mode = mode;
            // In SINGLE_UNIT mode the fetchSize argument is ignored and the size is forced to 1.
            if (mode == QueryMode.SINGLE_UNIT)
            {
                _fetchSize = 1;
                _fetchPageNumber = 1;
            }
            else
            {
                _fetchSize = fetchSize;
            }
            // The caller's pageNumber is stored in every mode, including SINGLE_UNIT.
            _fetchPageNumber = pageNumber;
        }

        /// <summary>
        /// Constructs the QueryRequest object given a time interval.
        /// </summary>
        /// <param name="fromDate">The from date.</param>
        /// <param name="toDate">The to date.</param>
        public AccountingQueryRequest(DateTime fromDate, DateTime toDate)
        {
            // In period mode UnitId stays null, and only FromDate and ToDate carry the filter.
            _mode = QueryMode.PERIOD;
            this.fromDate = fromDate;
            this.toDate = toDate;
        }
    }
}
