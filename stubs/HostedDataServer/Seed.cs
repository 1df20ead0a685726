// Stands in for the hosted-data web service: the users, organizations and published layers that the
// server starts with. Nothing is saved; each start begins from this data again.
namespace HostedDataServer
{
    /// <summary>
    /// An organization; a child points to its parent. Without a valid licence every request for it
    /// is refused with FWK-1012.
    /// </summary>
    public record Organization(string CustomerId, string CustomerName, string? ParentCustomerId, bool Licensed);

    /// <summary>
    /// A user who may log on, with the organization they belong to and whether they may see all
    /// organizations.
    /// </summary>
    public record User(string Name, string Password, string CustomerId, bool SeeAll);

    public static class Seed
    {
        public static readonly Organization[] Organizations =
        {
            new("100", "Northwind Survey", null, true),
            new("110", "Northwind Survey East", "100", true),
            new("120", "Northwind Survey West", "100", true),
            new("200", "Harbour Council", null, true),
            new("210", "Harbour Works", "200", true),
            new("300", "Lapsed Holdings", null, false),
        };

        public static readonly User[] Users =
        {
            new("admin", "admin-pass", "100", true),
            new("harbour", "harbour-pass", "200", false),
            new("east", "east-pass", "110", false),
            new("lapsed", "lapsed-pass", "300", false),
        };

        /// <summary>
        /// A new list for each server, as its layers change with every upload.
        /// </summary>
        public static List<Layer> Layers() => new()
        {
            Published("100", "roads", "Roads", "polyline", "NAME:C:50:0", "LENGTH:N:19:11"),
            Published("100", "parcels", null, "polygon", "PARCEL_ID:C:20:0", "AREA:N:19:11"),
            Published("100", "water_mains", "Water Mains", "polyline", "DIAMETER:N:10:0"),
            new Layer { CustomerId = "100", LayerName = "survey_points", DisplayName = "Survey Points", ClientDisplayName = "Survey Points",
                StagingId = "stg-survey_points", ShapeType = "point", PercentageImported = 50, Status = "processing" },
            Published("110", "hydrants", "Hydrants", "point", "HYD_ID:C:10:0"),
            Published("200", "moorings", "Moorings", "point", "BERTH:C:10:0"),
            Published("300", "old_boundaries", "Old Boundaries", "polygon", "NAME:C:50:0"),
        };

        private static Layer Published(string customerId, string layerName, string? displayName, string shapeType, params string[] fields) => new()
        {
            CustomerId = customerId,
            LayerName = layerName,
            Configured = true,
            DisplayName = displayName,
            ClientDisplayName = displayName,
            StagingId = "stg-" + layerName,
            PublishedId = "pub-" + layerName,
            ShapeType = shapeType,
            LastPublished = new DateTime(2024, 3, 1, 9, 30, 0, DateTimeKind.Utc),
            PercentageImported = 100,
            Status = "published",
            Fields = fields.ToList(),
        };
    }
}
