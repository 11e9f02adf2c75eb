using System;
using System.Data.Common;
using DL500.Panel.Connection.Common;
using Ace;
using Ace.Ats;

namespace DL500.Panel.Connection.Dgp
    {
    /// <summary>
    /// Represents standard DGP database.
    /// </summary>
    class StandardDgp : DgpTransfer
        {
        /// <summary>
        /// Initializes a new instance of the <see cref="StandardDgp" /> class.
        /// </summary>
        /// <param name="warnings">The warnings.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="dgpId">The DGP identifier.</param>
        /// <param name="dgp">The device.</param>
        /// <param name="version">The version.</param>
        internal StandardDgp(Action<Exception> warnings, DbConnection connection, int dgpId, AtsDgpDevice dgp, IMessage version)
            : base(warnings, connection, dgpId, dgp, version)
            {
            }

        /// <summary>
        /// Device type code 0, distinct from the wireless variant's 1.
        /// </summary>
        internal override int DeviceType
            {
            get { return 0; }
            }

        /// <summary>
        /// Uploads the minor data.
        /// </summary>
        protected internal override void UploadData()
            {
            }

        /// <summary>
        /// Downloads the minor data.
        /// </summary>
        protected internal override void DownloadData()
            {
            }

        /// <summary>
        /// The known device names.
        /// </summary>
        internal static readonly string[] Known = new[]
            {
            "ATS1201",
            "ATS1203",
            "ATS1210",
            "ATS1211",
            "ATS1220",
            "ATS121x.V24",
            "ATS120x.V24"
            };
        }
    }
