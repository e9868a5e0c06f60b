using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Telerik.Reporting;
using Telerik.Reporting.XmlSerialization;

namespace Belbeno.Oik.Modules.Documents.Documents.Report
{
    internal class ReportConnectionStringManager
    {
        private readonly string _connectionString;

        private readonly Dictionary<string, Telerik.Reporting.Report> _reportsInProgress = new Dictionary<string, Telerik.Reporting.Report>();

        public ReportConnectionStringManager(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Throws InvalidCastException unless the source is a UriReportSource; subreports and
        /// drill-through targets must be given by URI.
        /// </summary>
        public ReportSource UpdateReportSource(ReportSource sourceReportSource)
        {
            UriReportSource uriReportSource = (UriReportSource)sourceReportSource;
            if (_reportsInProgress.TryGetValue(uriReportSource.Uri, out Telerik.Reporting.Report inProgressReport))
            {
                return CreateInstanceReportSource(inProgressReport, uriReportSource);
            }
            // A fresh report is loaded from the URI so its data sources can be rewritten before
            // display.
            Telerik.Reporting.Report currentReport = DeserializeReport(uriReportSource);
            _reportsInProgress.Add(uriReportSource.Uri, currentReport);
            try
            {
                SetConnectionString(currentReport);
            }
            finally
            {
                _reportsInProgress.Remove(uriReportSource.Uri);
            }
            // Parameters of the incoming source are carried over to the returned instance source.
            return CreateInstanceReportSource(currentReport, uriReportSource);
        }

        /// <summary>
        /// Creates Telerik.Reporting.InstanceReportSource from a <see cref="IReportDocument"/> and <see cref="UriReportSource"/>.
        /// </summary>
        /// <param name="report">The report document that is the source of the instance report source.</param>
        /// <param name="originalReportSource">The source used to create the new one.</param>
        /// <returns></returns>
        private static ReportSource CreateInstanceReportSource(IReportDocument report, ReportSource originalReportSource)
        {
            // Wrap the current report in new report source
            InstanceReportSource instanceReportSource = new InstanceReportSource { ReportDocument = report };
            // Without this, values passed by the caller, such as drill-through arguments, would be
            // lost.
            instanceReportSource.Parameters.AddRange(originalReportSource.Parameters);
            return instanceReportSource;
        }

        /// <summary>
        /// Deserializes <see cref="Telerik.Reporting.Report"/> from a <see cref="UriReportSource"/>.
        /// </summary>
        /// <param name="uriReportSource">The report source.</param>
        /// <returns><see cref="Telerik.Reporting.Report"/> object.</returns>
        private static  Telerik.Reporting.Report DeserializeReport(UriReportSource uriReportSource)
        {
            string reportXml = uriReportSource.Uri;
            // Whitespace is skipped while reading the report definition.
            XmlReaderSettings settings = new XmlReaderSettings { IgnoreWhitespace = true };
            using (XmlReader reader = XmlReader.Create(reportXml, settings))
            {
                return (Telerik.Reporting.Report)new ReportXmlSerializer().Deserialize(reader);
            }
        }
        
        /// <summary>
        /// Walks the item tree recursively and sets every SqlDataSource found to the configured
        /// connection string.
        /// </summary>
        private void SetConnectionString(Telerik.Reporting.ReportItemBase reportItemBase)
        {
            // An item with no children stops here, so a report with no items also keeps its own
            // data source and parameter lists unchanged.
            if (reportItemBase.Items.Count < 1)
            {
                return;
            }

            if (reportItemBase is Telerik.Reporting.Report currentReport)
            {
                if (currentReport.DataSource is SqlDataSource sqlDataSource)
                { 
                    sqlDataSource.ConnectionString = _connectionString;
                }

                foreach (var currentReportParameter in currentReport.ReportParameters)
                {
                    if (currentReportParameter.AvailableValues.DataSource is SqlDataSource sqlDataSourceInner)
                    { 
                        sqlDataSourceInner.ConnectionString = _connectionString;
                    }
                }
            }

            // Children are handled depth first, before this item's actions and subreports are
            // replaced.
            foreach (var currentReportItem in reportItemBase.Items)
            {
                SetConnectionString(currentReportItem);

                // Check for report source for cascading report
                if (currentReportItem.Action is NavigateToReportAction reportAction)
                {
                    // Each drill-through target is loaded and rewritten here; a target that is
                    // already being rewritten is reused, so reports that point at each other end.
                    var newReportSource = UpdateReportSource(reportAction.ReportSource);

                    reportAction.ReportSource = newReportSource;
                }

                switch (currentReportItem)
                {
                    // Check for report source for sub report
                    case SubReport subReport:
                        subReport.ReportSource = UpdateReportSource(subReport.ReportSource);
                        break;

                    // check for table or graph
                    case DataItem dataItem:
                    {
                        if (dataItem.DataSource is SqlDataSource sqlDataSource)
                        {
                            sqlDataSource.ConnectionString = _connectionString;
                        }

                        break;
                    }
                }
            }
        }
    }
}
