// Stands in for the hosted-data web service: the Authenticate, OrganizationAdmin and HostedData calls,
// worked on the seed data with all state in memory and the uploaded zips in a folder of its own.
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace HostedDataServer
{
    /// <summary>
    /// A refused call; it becomes the reply with success false.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string code, string type, string error, string userMessage) : base(error)
        {
            Code = code;
            Type = type;
            UserMessage = userMessage;
        }

        public string Code { get; }

        public string Type { get; }

        public string UserMessage { get; }
    }

    /// <summary>
    /// Answers each svc and tsk with the reply envelope that the add-in reads: success, error,
    /// error_code, user_message, error_type and data, in snake_case.
    /// </summary>
    public class HostedDataService
    {
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        // The statuses a submitted job's layer goes through, one step further on each getStatus.
        private static readonly string[] PublishSteps = { "submitted", "ingesting", "processing", "producing", "published" };

        private readonly object gate = new();
        private readonly string uploadDir;
        private readonly Dictionary<string, User> sessions = new();
        private readonly Dictionary<string, Job> jobs = new();
        private readonly List<Layer> layers = Seed.Layers();
        private int nextId = 1;

        public HostedDataService(string uploadDir)
        {
            this.uploadDir = uploadDir;
            Directory.CreateDirectory(uploadDir);
        }

        public object Handle(string svc, string tsk, Func<string, string> parameter, IFormFile? file)
        {
            try
            {
                lock (gate)
                {
                    return (svc + "." + tsk) switch
                    {
                        "Authenticate.getToken" => GetToken(parameter("user"), parameter("pass")),
                        "Authenticate.logout" => Logout(parameter("key")),
                        _ => Call(svc + "." + tsk, Session(parameter("key")), ReadRequest(parameter("req")), file),
                    };
                }
            }
            catch (ServiceException ex)
            {
                return new { Success = false, Error = ex.Message, ErrorCode = ex.Code, UserMessage = ex.UserMessage, ErrorType = ex.Type };
            }
        }

        private object Call(string call, User user, Request req, IFormFile? file) => call switch
        {
            "OrganizationAdmin.getAllOrganizations" => Ok(GetAllOrganizations(user, req)),
            "HostedData.getLayers" => Ok(LayersOf(Organization(user, req.CustomerId))),
            "HostedData.getLayer" => GetLayer(user, req),
            "HostedData.prepareForUpload" => Ok(PrepareForUpload(user, req)),
            "HostedData.uploadData" => Ok(UploadData(user, req, file)),
            "HostedData.notifyFinished" => Ok(NotifyFinished(Job(user, req.JobId))),
            "HostedData.submitJob" => Ok(SubmitJob(Job(user, req.JobId))),
            "HostedData.getStatus" => Ok(GetStatus(Job(user, req.JobId))),
            "HostedData.cancelJob" => Ok(CancelJob(Job(user, req.JobId))),
            _ => throw BadRequest("Unknown call " + call),
        };

        private static object Ok(object data) => new { Success = true, Data = data };

        #region Authenticate

        private object GetToken(string name, string password)
        {
            var user = Seed.Users.FirstOrDefault(u => u.Name == name && u.Password == password)
                ?? throw new ServiceException("FWK-1001", "authentication", "Invalid user name or password", "The user name or password is not correct.");
            var key = Guid.NewGuid().ToString("N");
            sessions[key] = user;
            return Ok(new { Key = key });
        }

        private object Logout(string key)
        {
            Session(key);
            sessions.Remove(key);
            return new { Success = true };
        }

        private User Session(string key) => sessions.TryGetValue(key, out var user) ? user
            : throw new ServiceException("FWK-1002", "authentication", "The key is not valid or has ended", "Your session has ended. Please log on again.");

        #endregion

        #region Organizations

        /// <summary>
        /// An organization the user may work for. One without a valid licence is refused with
        /// FWK-1012, on which the add-in logs the user out.
        /// </summary>
        private Organization Organization(User user, string? customerId)
        {
            var organization = Seed.Organizations.FirstOrDefault(o => o.CustomerId == customerId);
            if (organization == null || !(user.SeeAll || IsWithin(organization, user.CustomerId)))
            {
                throw new ServiceException("FWK-1005", "authorization", "No organization '" + customerId + "' for this user", "You have no access to this organization.");
            }

            if (!organization.Licensed)
            {
                throw new ServiceException("FWK-1012", "licence", "The licence of organization '" + customerId + "' is not valid",
                    "The licence of " + organization.CustomerName + " is not valid. Please contact your administrator.");
            }

            return organization;
        }

        private static bool IsWithin(Organization organization, string ancestorId) => organization.CustomerId == ancestorId
            || (organization.ParentCustomerId != null && IsWithin(Seed.Organizations.First(o => o.CustomerId == organization.ParentCustomerId), ancestorId));

        private static IEnumerable<Organization> Children(string customerId) => Seed.Organizations.Where(o => o.ParentCustomerId == customerId);

        /// <summary>
        /// With an empty id, the user's organizations: all the top-level ones for a user who may see
        /// all (every one, unless children are excluded), else the user's own and its children. With
        /// an id, that organization's children.
        /// </summary>
        private object GetAllOrganizations(User user, Request req)
        {
            IEnumerable<Organization> list;
            if (string.IsNullOrEmpty(req.CustomerId))
            {
                var own = Organization(user, user.CustomerId);
                list = user.SeeAll ? Seed.Organizations.Where(o => o.ParentCustomerId == null || !req.SuperExcludeChildren) : Children(own.CustomerId).Prepend(own);
            }
            else
            {
                list = Children(Organization(user, req.CustomerId).CustomerId);
            }

            return new
            {
                AllOrganizations = user.SeeAll,
                Organizations = list.Select(o => new { o.CustomerId, o.CustomerName, IsParent = Children(o.CustomerId).Any(), o.ParentCustomerId }),
            };
        }

        #endregion

        #region Layers and jobs

        private List<Layer> LayersOf(Organization organization) => layers.Where(l => l.CustomerId == organization.CustomerId).ToList();

        /// <summary>
        /// A layer by staging or published id; this reply carries the layer's fields at its top level.
        /// </summary>
        private object GetLayer(User user, Request req)
        {
            var layer = LayersOf(Organization(user, req.CustomerId)).FirstOrDefault(l =>
                    (!string.IsNullOrEmpty(req.StagingId) && l.StagingId == req.StagingId) || (!string.IsNullOrEmpty(req.PublishedId) && l.PublishedId == req.PublishedId))
                ?? throw NotFound("layer", req.StagingId + " " + req.PublishedId);
            var reply = JsonSerializer.SerializeToNode(layer, Json)!.AsObject();
            reply["success"] = true;
            return reply;
        }

        /// <summary>
        /// A layer name new to the organization creates the layer, as prepared.
        /// </summary>
        private object PrepareForUpload(User user, Request req)
        {
            var organization = Organization(user, req.CustomerId);
            if (string.IsNullOrEmpty(req.LayerName))
            {
                throw BadRequest("No layer_name given");
            }

            var layer = LayersOf(organization).FirstOrDefault(l => l.LayerName == req.LayerName);
            if (layer == null)
            {
                layer = new Layer { CustomerId = organization.CustomerId, LayerName = req.LayerName, DisplayName = req.ClientDisplayName,
                    ClientDisplayName = req.ClientDisplayName, StagingId = "stg-" + nextId++, Status = "prepared" };
                layers.Add(layer);
            }

            return new { layer.LayerName, req.FileFormat, NewLayer = layer.LastPublished == null, layer.CustomerId, UserId = user.Name, layer.Status };
        }

        /// <summary>
        /// Keeps the zip sent in Filedata and opens a job for the prepared layer.
        /// </summary>
        private Job UploadData(User user, Request req, IFormFile? file)
        {
            var layer = LayersOf(Organization(user, req.CustomerId)).FirstOrDefault(l => l.LayerName == req.LayerName)
                ?? throw NotFound("prepared layer", req.LayerName);
            if (file == null)
            {
                throw BadRequest("No file sent in Filedata");
            }

            var job = new Job { JobId = Guid.NewGuid().ToString("N"), Layer = layer, FileFormat = req.FileFormat, NewLayer = layer.LastPublished == null,
                UserId = user.Name, PreviousStatus = layer.Status };
            job.Zip = Path.Combine(uploadDir, job.JobId + ".zip");
            using (var stream = File.Create(job.Zip))
            {
                file.CopyTo(stream);
            }

            jobs[job.JobId] = job;
            job.Status = layer.Status = "uploaded";
            return job;
        }

        private Job Job(User user, string? jobId)
        {
            if (jobId == null || !jobs.TryGetValue(jobId, out var job))
            {
                throw NotFound("job", jobId);
            }

            Organization(user, job.CustomerId);
            return job;
        }

        /// <summary>
        /// Checks the uploaded zip: every shapefile part under vector_data where data was sent, an
        /// .sld under symbology, and whether the .dbf fields differ from the layer's last upload.
        /// </summary>
        private Job NotifyFinished(Job job)
        {
            Expect(job, "uploaded");
            try
            {
                using var zip = ZipFile.OpenRead(job.Zip);
                var entries = zip.Entries.Where(e => e.Length > 0).ToDictionary(e => e.FullName.Replace('\\', '/'));
                var data = entries.Keys.Where(n => n.StartsWith("vector_data/")).ToList();
                job.Data = data.Count > 0;
                job.Symbology = entries.Keys.Any(n => n.StartsWith("symbology/") && n.EndsWith(".sld", StringComparison.OrdinalIgnoreCase));
                if (!job.Data && !job.Symbology)
                {
                    throw Invalid("The upload holds neither shapefile data nor an .sld");
                }

                if (job.Data)
                {
                    var missing = new[] { ".shp", ".shx", ".dbf", ".prj" }.FirstOrDefault(part => !data.Any(n => n.EndsWith(part, StringComparison.OrdinalIgnoreCase)));
                    if (missing != null)
                    {
                        throw Invalid("The shapefile's " + missing + " file is missing");
                    }

                    using (var dbf = entries[data.First(n => n.EndsWith(".dbf", StringComparison.OrdinalIgnoreCase))].Open())
                    {
                        job.Fields = DbfFields(dbf);
                    }

                    job.SchemaMismatch = job.Layer.Fields != null && !job.Layer.Fields.SequenceEqual(job.Fields);
                }
            }
            catch (Exception ex) when (ex is ServiceException or InvalidDataException or EndOfStreamException or ArgumentException)
            {
                // A failed check ends the job, and its layer goes back to the status it had before.
                job.Status = "error";
                job.Layer.Status = job.PreviousStatus;
                throw ex as ServiceException ?? Invalid("The upload can't be read: " + ex.Message.TrimEnd('.'));
            }

            job.Status = job.Layer.Status = "verified";
            return job;
        }

        /// <summary>
        /// The field descriptors of a dBASE header, each as name:type:length:decimals.
        /// </summary>
        private static List<string> DbfFields(Stream dbf)
        {
            var head = new byte[32];
            dbf.ReadExactly(head);
            var descriptors = new byte[BitConverter.ToUInt16(head, 8) - 32];
            dbf.ReadExactly(descriptors);
            var fields = new List<string>();
            for (var i = 0; i + 32 <= descriptors.Length && descriptors[i] != 0x0D; i += 32)
            {
                fields.Add(Encoding.ASCII.GetString(descriptors, i, 11).TrimEnd('\0') + ":" + (char)descriptors[i + 11] + ":" + descriptors[i + 16] + ":" + descriptors[i + 17]);
            }

            return fields;
        }

        private Job SubmitJob(Job job)
        {
            Expect(job, "verified");
            job.Status = job.Layer.Status = PublishSteps[0];
            return job;
        }

        /// <summary>
        /// Moves a submitted job's layer one status further; on reaching published the layer gets its
        /// publish date and id, and the upload's fields become the layer's.
        /// </summary>
        private object GetStatus(Job job)
        {
            var step = Array.IndexOf(PublishSteps, job.Status);
            if (step >= 0 && step < PublishSteps.Length - 1)
            {
                job.Status = job.Layer.Status = PublishSteps[++step];
                job.Layer.PercentageImported = step * 100 / (PublishSteps.Length - 1);
                if (job.Status == "published")
                {
                    job.Layer.LastPublished = DateTime.UtcNow;
                    job.Layer.PublishedId ??= "pub-" + nextId++;
                    job.Layer.Fields = job.Data ? job.Fields : job.Layer.Fields;
                }
            }

            return new { job.JobId, Layers = new[] { job.Layer } };
        }

        /// <summary>
        /// Cancels a job that has not ended; its layer goes back to the status it had before.
        /// </summary>
        private Job CancelJob(Job job)
        {
            if (job.Status is "published" or "canceled")
            {
                throw new ServiceException("HDS-1003", "request", "The job is already " + job.Status, "The job has already ended.");
            }

            job.Status = "canceled";
            job.Layer.Status = job.PreviousStatus;
            return job;
        }

        private static void Expect(Job job, string status)
        {
            if (job.Status != status)
            {
                throw new ServiceException("HDS-1003", "request", "The job is " + job.Status + ", not " + status, "The job can't take this step now.");
            }
        }

        #endregion

        private static Request ReadRequest(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<Request>(json.Length == 0 ? "{}" : json, Json) ?? new Request();
            }
            catch (JsonException)
            {
                throw BadRequest("The req parameter is not valid JSON");
            }
        }

        private static ServiceException BadRequest(string error) => new("HDS-1000", "request", error, "The request was not understood: " + error);

        private static ServiceException NotFound(string what, string? id) => new("HDS-1002", "request", "No " + what + " '" + id + "'", "The " + what + " was not found.");

        private static ServiceException Invalid(string error) => new("HDS-1004", "validation", error, error + ".");
    }

    /// <summary>
    /// A hosted layer, written with the field names of the add-in's JallenexLayer message.
    /// </summary>
    public class Layer
    {
        [JsonIgnore] public string CustomerId { get; set; } = "";
        public string LayerName { get; set; } = "";
        public bool Configured { get; set; }
        public string? DisplayName { get; set; }
        public string? ClientDisplayName { get; set; }
        public string? PublishedId { get; set; }
        public string? StagingId { get; set; }
        public string? ShapeType { get; set; }
        public DateTime? LastPublished { get; set; }
        public int PercentageImported { get; set; }
        public string Status { get; set; } = "";

        // The .dbf fields of the last published upload.
        [JsonIgnore] public List<string>? Fields { get; set; }
    }

    /// <summary>
    /// An upload job, written with the field names of the add-in's upload, validation, submit and
    /// cancel results.
    /// </summary>
    public class Job
    {
        public string JobId { get; set; } = "";
        public string LayerName => Layer.LayerName;
        public string? FileFormat { get; set; }
        public bool NewLayer { get; set; }
        public string CustomerId => Layer.CustomerId;
        public string UserId { get; set; } = "";
        public string Status { get; set; } = "";
        public bool Data { get; set; }
        public bool Symbology { get; set; }
        public bool SchemaMismatch { get; set; }
        [JsonIgnore] public Layer Layer { get; set; } = null!;
        [JsonIgnore] public string Zip { get; set; } = "";
        [JsonIgnore] public string PreviousStatus { get; set; } = "";
        [JsonIgnore] public List<string>? Fields { get; set; }
    }

    /// <summary>
    /// The req parameter: one JSON object, whose fields depend on the call.
    /// </summary>
    public class Request
    {
        public string? CustomerId { get; set; }
        public bool SuperExcludeChildren { get; set; }
        public string? LayerName { get; set; }
        public string? ClientDisplayName { get; set; }
        public string? FileFormat { get; set; }
        public string? JobId { get; set; }
        public string? StagingId { get; set; }
        public string? PublishedId { get; set; }
    }
}
