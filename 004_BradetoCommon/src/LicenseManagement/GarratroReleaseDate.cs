/*
 * Holds the release, sales-end and support-end dates of one product version, and builds them from
 * hard-coded release tables. GetProductReleaseDate looks up a release date by product id and exact
 * version. When nothing matches, it returns the Unix epoch date, or 2032-12-31 when asked for a
 * next version. CreateReleaseDatePoco calls it twice, once for the version itself and once for the
 * version after it. From the second date it derives a month-end date about eighteen months later.
 * The static Product_Release_Dates list is filled during static initialization by calling
 * CreateReleaseDatePoco once per listed product and version.
 */
using System;
using System.Collections.Generic;
using Bradeto.Common.Extensions;

namespace Bradeto.Common.LicenseManagement;

/// <summary>
/// SRXN Product Release Date Class
/// </summary>
public class  GarratroReleaseDate
{
    /// <summary>
    /// Product Id for this product release
    /// </summary>
    public int ProductId { get; set; }

    /// <summary>
    /// Version number for this product release
    /// </summary>
    public int Version { get; set; }

    /// <summary>
    /// Product Release date
    /// </summary>
    public DateOnly Release_Date { get; set; }

    /// <summary>
    /// Sales End date
    /// </summary>
    public DateOnly Sales_End_Date { get; set; }

    /// <summary>
    /// Maintenance end date used for this release
    /// </summary>
    public DateOnly Support_End_Date { get; set; }

    #region Constructors
    /// <summary>
    /// Default constructor needed for serialization
    /// </summary>
    public GarratroReleaseDate() : this(Products.Unknown.Id, 0, DateTime.UtcNow.NxDateOnly(), DateTime.UtcNow.NxDateOnly(), DateTime.UtcNow.NxDateOnly()) { }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="productId"></param>
    /// <param name="vers"></param>
    /// <param name="releaseDate"></param>
    /// <param name="SalesEndDate"></param>
    /// <param name="SupportEndDate"></param>
    public GarratroReleaseDate(int productId, int vers, DateOnly releaseDate, DateOnly SalesEndDate, DateOnly SupportEndDate)
    {
        // Values are assigned by position. CreateReleaseDatePoco passes the next version's release
        // date as the fourth argument and its computed month-end date as the fifth, so those end
        // up in Sales_End_Date and Support_End_Date respectively.
        ProductId = productId;
        Version = vers;
        Release_Date = releaseDate;
        Sales_End_Date = SalesEndDate;
        Support_End_Date = SupportEndDate;
    }
    #endregion

    /// <summary>
    /// Get latest release date info for specific product and its versions dates
    /// </summary>
    public static DateOnly GetProductReleaseDate(int iProductId, int iVersion, bool isNextVersion = false)
    {
        // The Unix epoch date is the starting value. It is what comes back when isNextVersion is
        // false and the product id or version matches no table entry, for example DMZ version 14
        // or any id outside the three cases below.
        DateOnly oDate = DateTime.UnixEpoch.NxDateOnly();

        try
        {
            if (isNextVersion)
            {
                // For a next-version lookup the fallback becomes 2032-12-31 instead, so a version
                // with no listed release yet, such as MFT 21, yields that far date. A matching
                // table entry below still overwrites it.
                oDate = new DateOnly(2032, 12, 31);
            }

            // Each case is an if/else chain over exact version numbers. A version missing from the
            // chain, or a product id with no case, leaves oDate at the fallback chosen above.
            switch (iProductId)
            {
                // DMZ lists versions 5 to 12 and 16 to 20, so 13 to 15 keep the fallback.
                case Products.DMZ_ID: // DMZ
                    {
                        if (iVersion == 20)
                        {
                            oDate = new DateOnly(2020, 10, 16);
                        }
                        else if (iVersion == 19)
                        {
                            oDate = new DateOnly(2019, 2, 11);
                        }
                        else if (iVersion == 18)
                        {
                            oDate = new DateOnly(2018, 2, 1);
                        }
                        else if (iVersion == 17)
                        {
                            oDate = new DateOnly(2017, 3, 3);
                        }
                        else if (iVersion == 16)
                        {
                            oDate = new DateOnly(2016, 1, 1);
                        }
                        else if (iVersion == 12)
                        {
                            oDate = new DateOnly(2014, 7, 19);
                        }
                        else if (iVersion == 11)
                        {
                            oDate = new DateOnly(2013, 2, 1);
                        }
                        else if (iVersion == 10)
                        {
                            oDate = new DateOnly(2011, 5, 1);
                        }
                        else if (iVersion == 9)
                        {
                            oDate = new DateOnly(2009, 4, 1);
                        }
                        else if (iVersion == 8)
                        {
                            oDate = new DateOnly(2008, 1, 1);
                        }
                        else if (iVersion == 7)
                        {
                            oDate = new DateOnly(2005, 12, 13);
                        }
                        else if (iVersion == 6)
                        {
                            oDate = new DateOnly(2004, 2, 1);
                        }
                        else if (iVersion == 5)
                        {
                            oDate = new DateOnly(2002, 2, 1);
                        }
                    }
                    break;
                // MFT lists versions 2 to 6 and 16 to 20, so version 1 and versions 7 to 15 keep
                // the fallback.
                case Products.MFT_ID: // MFT
                    {
                        if (iVersion == 20)
                        {
                            oDate = new DateOnly(2022, 6, 3);
                        }
                        else if (iVersion == 19)
                        {
                            oDate = new DateOnly(2019, 2, 11);
                        }
                        else if (iVersion == 18)
                        {
                            oDate = new DateOnly(2018, 3, 1);
                        }
                        else if (iVersion == 17)
                        {
                            oDate = new DateOnly(2017, 3, 14);
                        }
                        else if (iVersion == 16)
                        {
                            oDate = new DateOnly(2016, 3, 1);
                        }
                        else if (iVersion == 6)
                        {
                            oDate = new DateOnly(2014, 10, 28);
                        }
                        else if (iVersion == 5)
                        {
                            oDate = new DateOnly(2013, 6, 25);
                        }
                        else if (iVersion == 4)
                        {
                            oDate = new DateOnly(2011, 5, 1);
                        }
                        else if (iVersion == 3)
                        {
                            oDate = new DateOnly(2009, 3, 9);
                        }
                        else if (iVersion == 2)
                        {
                            oDate = new DateOnly(2008, 2, 1);
                        }
                    }
                    break;
                // Titan and Priveren share one release table.
                case Products.SFTP_ID: // Titan
                case Products.Priveren.Id: // Priveren
                    {
                        // This shared table lists versions 1 to 11 and 16 to 20, so 12 to 15 keep
                        // the fallback.
                        if (iVersion == 20)
                        {
                            oDate = new DateOnly(2022, 6, 3);
                        }
                        else if (iVersion == 19)
                        {
                            oDate = new DateOnly(2019, 2, 11);
                        }
                        else if (iVersion == 18)
                        {
                            oDate = new DateOnly(2018, 3, 1);
                        }
                        else if (iVersion == 17)
                        {
                            oDate = new DateOnly(2017, 3, 14);
                        }
                        else if (iVersion == 16)
                        {
                            oDate = new DateOnly(2016, 3, 1);
                        }
                        else if (iVersion == 11)
                        {
                            oDate = new DateOnly(2015, 1, 1);
                        }
                        else if (iVersion == 10)
                        {
                            oDate = new DateOnly(2013, 5, 29);
                        }
                        else if (iVersion == 9)
                        {
                            oDate = new DateOnly(2012, 1, 1);
                        }
                        else if (iVersion == 8)
                        {
                            oDate = new DateOnly(2010, 1, 1);
                        }
                        else if (iVersion == 7)
                        {
                            oDate = new DateOnly(2008, 12, 8);
                        }
                        else if (iVersion == 6)
                        {
                            oDate = new DateOnly(2007, 7, 10);
                        }
                        else if (iVersion == 5)
                        {
                            oDate = new DateOnly(2005, 10, 4);
                        }
                        else if (iVersion == 4)
                        {
                            oDate = new DateOnly(2005, 3, 22);
                        }
                        else if (iVersion == 3)
                        {
                            oDate = new DateOnly(2004, 2, 17);
                        }
                        else if (iVersion == 2)
                        {
                            oDate = new DateOnly(2002, 12, 5);
                        }
                        else if (iVersion == 1)
                        {
                            oDate = new DateOnly(2002, 2, 8);
                        }
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            // don't care for now
        }

        // The catch swallows any exception, so the caller gets whatever oDate held at that point
        // and never sees an error.
        return oDate;
    }

    /// <summary>
    /// Get the current product release date and estimate
    /// the sales end date and support end date for use in dates and licensing stuff
    /// </summary>
    /// <returns></returns>
    public static GarratroReleaseDate CreateReleaseDatePoco(int iProductId, int iVersion)
    {
        // Get base info
        DateOnly rel_date = GetProductReleaseDate(iProductId, iVersion, false);
        // Both dates start equal to the release date. That is what the returned object carries in
        // those slots if the try block below throws before reassigning them, because its catch
        // swallows the exception.
        DateOnly next_rel_date = rel_date;
        DateOnly sales_end_date = rel_date;
        // The next version is normally one higher, for example 19 gives 20. The switch below
        // overrides it only at the numbering jumps.
        int nextVersion = iVersion + 1;

        // 365 * 1.5 is 547.5. Math.Round defaults to round-half-to-even, which gives 548, so this
        // span is 548 days.
        TimeSpan preReleaseDays = new(Convert.ToInt16(Math.Round(365.0 * 1.5)), 0, 0, 0);

        try
        {
            // Only MFT, the shared Titan/Priveren ids and DMZ have jumps. Any other id keeps
            // iVersion + 1.
            switch (iProductId)
            {
                // Version numbering jumps to 16 after MFT 6, Titan and Priveren 11, and DMZ 12, so
                // the next release is looked up as version 16.
                case Products.MFT_ID: // MFT
                    if (iVersion == 6)
                        nextVersion = 16;
                    break;
                case Products.SFTP_ID:
                case Products.Priveren.Id: // Priveren
                    if (iVersion == 11)
                        nextVersion = 16;
                    break;
                case Products.DMZ_ID: // DMZ
                    if (iVersion == 12)
                        nextVersion = 16;
                    break;
            }

            // Passing true makes an unlisted next version return 2032-12-31 rather than the epoch.
            // For example, MFT 20 looks up version 21 and gets 2032-12-31.
            next_rel_date = GetProductReleaseDate(iProductId, nextVersion, true);
            if (next_rel_date == DateTime.UnixEpoch.NxDateOnly())
            {
                sales_end_date = new DateTime(2032, 12, 31).NxDateOnly();
            }
            else
            {
                // Worked example for MFT 19: the next release, version 20, is 2022-06-03. Adding
                // 548 days gives 2023-12-03, adding one more month gives 2024-01-03, and
                // subtracting that day number (3) below gives 2023-12-31.
                sales_end_date = next_rel_date.AddDays((int)preReleaseDays.TotalDays);
                // Adding a month before the day count is subtracted moves the result to the last
                // day of the month in which the 548-day mark falls. Without it, the result would
                // be the last day of the month before.
                sales_end_date = sales_end_date.AddMonths(1);
            }

            // Sales end is always the last day of the previous month
            sales_end_date = sales_end_date.AddDays(-1 * sales_end_date.Day);
        }
        catch (Exception ex)
        {
            // Don't care...
        }

        // Argument order matters here: next_rel_date fills Sales_End_Date and sales_end_date fills
        // Support_End_Date. For MFT 19 these are 2022-06-03 and 2023-12-31.
        return new GarratroReleaseDate(iProductId, iVersion, rel_date, next_rel_date, sales_end_date);
    }//CreateReleaseDatePoco()

    /// <summary>
    /// Product release dates shared via singleton.
    /// </summary>
    public static List<GarratroReleaseDate> Product_Release_Dates = new()
    {
        CreateReleaseDatePoco(Products.WebDrive.Id, 19),
        CreateReleaseDatePoco(Products.WebDrive.Id, 18),
        CreateReleaseDatePoco(Products.WebDrive.Id, 17),
        CreateReleaseDatePoco(Products.WebDrive.Id, 16),
        CreateReleaseDatePoco(Products.WebDrive.Id, 12),
        CreateReleaseDatePoco(Products.WebDrive.Id, 11),
        CreateReleaseDatePoco(Products.WebDrive.Id, 10),
        CreateReleaseDatePoco(Products.WebDrive.Id, 9),
        CreateReleaseDatePoco(Products.WebDrive.Id, 8),
        CreateReleaseDatePoco(Products.WebDrive.Id, 7),
        CreateReleaseDatePoco(Products.WebDrive.Id, 6),
        CreateReleaseDatePoco(Products.WebDrive.Id, 5),

        CreateReleaseDatePoco(Products.DmzServer.Id, 19),
        CreateReleaseDatePoco(Products.DmzServer.Id, 18),
        CreateReleaseDatePoco(Products.DmzServer.Id, 17),
        CreateReleaseDatePoco(Products.DmzServer.Id, 16),
        CreateReleaseDatePoco(Products.DmzServer.Id, 6),
        CreateReleaseDatePoco(Products.DmzServer.Id, 5),
        CreateReleaseDatePoco(Products.DmzServer.Id, 4),
        CreateReleaseDatePoco(Products.DmzServer.Id, 3),
        CreateReleaseDatePoco(Products.DmzServer.Id, 2),

        CreateReleaseDatePoco(Products.MftServer.Id, 19),
        CreateReleaseDatePoco(Products.MftServer.Id, 18),
        CreateReleaseDatePoco(Products.MftServer.Id, 17),
        CreateReleaseDatePoco(Products.MftServer.Id, 16),
        CreateReleaseDatePoco(Products.MftServer.Id, 11),
        CreateReleaseDatePoco(Products.MftServer.Id, 10),
        CreateReleaseDatePoco(Products.MftServer.Id, 9),
        CreateReleaseDatePoco(Products.MftServer.Id, 8),
        CreateReleaseDatePoco(Products.MftServer.Id, 7),
        CreateReleaseDatePoco(Products.MftServer.Id, 6),
        CreateReleaseDatePoco(Products.MftServer.Id, 5),
        CreateReleaseDatePoco(Products.MftServer.Id, 4),
        CreateReleaseDatePoco(Products.MftServer.Id, 3),
        CreateReleaseDatePoco(Products.MftServer.Id, 2),
        CreateReleaseDatePoco(Products.MftServer.Id, 1),

        CreateReleaseDatePoco(Products.TitanSFTP.Id, 19),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 18),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 17),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 16),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 11),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 10),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 9),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 8),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 7),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 6),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 5),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 4),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 3),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 2),
        CreateReleaseDatePoco(Products.TitanSFTP.Id, 1)
    };
}
