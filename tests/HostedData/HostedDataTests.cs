/*
 * Integration tests that call the add-in's authentication, organization, layer-listing and upload
 * services against the server shared through the HostedDataServer collection, checking results
 * against that server's seed data. Every service reports through a callback, so each call is
 * wrapped in Await, which returns what the callback sets on done. LogOn gets a fresh key in each
 * test. Upload builds a small shapefile folder, zips it with the publisher's Zipper and then runs
 * prepare, upload and notify, returning the prepare and validation results for the job tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using GalriTia.Model;
using GalriTia.ViewModel;
using GalriTia.Web;
using GalriTia.Web.EventArgs;
using GalriTia.Publish;
using Xunit;
using static TestServices;
using GetStatusResult = GalriTia.Web.Messages.GetStatusResult;

/// <summary>
/// The add-in's hosted-data services, called as its view models and publisher call them, against
/// the stand-in server and its seed data.
/// </summary>
[Collection("HostedDataServer")]
public class HostedDataTests
{
    private readonly HostedDataServerFixture fixture;

    public HostedDataTests(HostedDataServerFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void LogOnGivesAKeyOnlyForTheRightPasswordAndLogoutEndsIt()
    {
        var service = new AuthenticateService();
        // A wrong password still invokes the callback, with null data and the server's message for
        // the user.
        var refused = Await<(AuthenticateData Data, string Code, string Message)>(done =>
            service.GetAuthenticateData("admin", "wrong", (d, c, m) => done.SetResult((d, c, m))));
        Assert.Null(refused.Data);
        Assert.Equal("The user name or password is not correct.", refused.Message);

        var key = LogOn();
        // After Logout the same key is refused, and the organization call reports code FWK-1002.
        service.Logout(key);
        Assert.Equal("FWK-1002", Organizations(new OrganizationAdminService(), key, "").Code);
    }

    [Fact]
    public void OrganizationsStartAtTheUsersParentAndListItsChildrenOnTheSecondCall()
    {
        var service = new OrganizationAdminService();
        var key = LogOn();
        // An empty customer id asks for the top of the tree: the user's parent organization,
        // flagged as having more children.
        var top = Organizations(service, key, "");
        Assert.True(top.All);
        Assert.Equal("Northwind Survey", top.Users.CustomerName);
        Assert.True(top.Users.HasMoreChildren);
        // Passing the parent's id returns its children, expected in seed order as ids 110 then
        // 120.
        Assert.Equal(new[] { "110", "120" }, Organizations(service, key, top.Users.CustomerId).List.Select(o => o.CustomerId));

        // A user who may not see all organizations gets their own with its children, none to expand.
        var own = Organizations(service, LogOn("harbour"), "");
        Assert.False(own.All);
        Assert.Equal("Harbour Council", own.Users.CustomerName);
        Assert.All(own.List, o => Assert.False(o.HasMoreChildren));
    }

    [Fact]
    public void LayersViewModelListsThePublishedLayersByDisplayName()
    {
        var key = LogOn();
        // The key and organization 100 reach the view model only as messages on the default
        // Messenger, and the test waits for the view model to broadcast its layer list.
        var viewModel = new JallenexLayersViewModel(new AuthenticateService(), new HostedDataService(), null);
        try
        {
            Await<ICollection<JallenexLayerViewModel>>(done =>
            {
                // The final true also receives derived message types, so any ICollection
                // implementation that is sent is caught.
                Messenger.Default.Register<ICollection<JallenexLayerViewModel>>(this, layers => done.TrySetResult(layers), true);
                Messenger.Default.Send(new AuthenticateData { Key = key });
                Messenger.Default.Send(new Organization { CustomerId = "100" });
            });
            // The layer with no display name is listed under its layer name; the one still processing is left out.
            Assert.Equal(new[] { "parcels", "Roads", "Water Mains" }, viewModel.JallenexLayers.Select(l => l.Model.DisplayName));
        }
        finally
        {
            // The default Messenger is static, so both registrations are removed to keep stale
            // handlers from firing in later tests.
            Messenger.Default.Unregister(this);
            Messenger.Default.Unregister(viewModel);
        }
    }

    [Fact]
    public void UnlicensedOrganizationSendsLogoutAndDoesNotCallBack()
    {
        var key = LogOn();
        var calledBack = false;
        // For organization 300 the test expects a LogoutData message instead of the callback, so
        // it waits on the message and then checks that the callback flag stayed false.
        var logout = Await<LogoutData>(done =>
        {
            Messenger.Default.Register<LogoutData>(this, data => done.TrySetResult(data), true);
            new HostedDataService().GetLayers(key, "300", (layers, code, message) => calledBack = true);
        });
        Messenger.Default.Unregister(this);
        Assert.Contains("Lapsed Holdings", logout.Message);
        Assert.False(calledBack);
    }

    [Fact]
    public void UploadRunsFromPrepareToPublishedAndAnUploadWithOtherFieldsMismatches()
    {
        var service = new HostedDataService();
        var key = LogOn();
        // The first upload of a layer name creates the layer, and data, symbology and schema all
        // pass validation.
        var first = Upload(service, key, "streets", "NAME", "LENGTH");
        Assert.True(first.Prepared.NewLayer);
        Assert.True(first.Validation.Data && first.Validation.Symbology && !first.Validation.SchemaMismatch);
        // Submitting the validated job returns the job id that GetStatus is then polled with.
        var submitted = Await<SubmitJobResult>(done => service.SubmitJob(key, first.Validation.JobId, (r, c, m) => done.SetResult(r)));
        Assert.Equal("submitted", submitted.Status);

        var statuses = new List<string>();
        GetStatusResult status;
        // The expected list requires the server to move one state per poll. The loop stops at
        // published or after ten polls, so a stuck job fails the sequence assertion instead of
        // looping forever.
        do
        {
            status = Await<GetStatusResult>(done => service.GetStatus(key, submitted.JobId, (r, c, m) => done.SetResult(r)));
            statuses.Add(status.layers[0].status);
        }
        while (statuses.Last() != "published" && statuses.Count < 10);
        Assert.Equal(new[] { "ingesting", "processing", "producing", "published" }, statuses);
        Assert.NotEqual(default(DateTime), status.layers[0].last_published);

        // The same layer is uploaded with WIDTH in place of LENGTH. The layer now exists, and the
        // changed field list is reported as a schema mismatch.
        var second = Upload(service, key, "streets", "NAME", "WIDTH");
        Assert.False(second.Prepared.NewLayer);
        Assert.True(second.Validation.SchemaMismatch);
    }

    [Fact]
    public void CancelJobCancelsASubmittedJobOnce()
    {
        var service = new HostedDataService();
        var key = LogOn();
        var jobId = Upload(service, key, "culverts", "NAME").Validation.JobId;
        Await<SubmitJobResult>(done => service.SubmitJob(key, jobId, (r, c, m) => done.SetResult(r)));

        // Each cancel uses a new web client and waits for its CancelJobCompleted event.
        CancelJobCompletedEventArgs Cancel(string id) => Await<CancelJobCompletedEventArgs>(done =>
        {
            var web = new HostedDataWebService();
            web.CancelJobCompleted += (sender, e) => done.SetResult(e);
            web.CancelJobAsync(key, id);
        });
        // The first cancel of a submitted job succeeds. A second cancel on the same id and a
        // cancel of an unknown id both come back with a message for the user.
        Assert.Equal("canceled", Cancel(jobId).result.status);
        Assert.Equal("The job has already ended.", Cancel(jobId).user_message);
        Assert.Equal("The job was not found.", Cancel("no-such-job").user_message);
    }

    /// <summary>
    /// Seed passwords are the user name followed by -pass, and only the Key of the result is used.
    /// </summary>
    private static string LogOn(string user = "admin") => Await<AuthenticateData>(done =>
        new AuthenticateService().GetAuthenticateData(user, user + "-pass", (d, c, m) => done.SetResult(d))).Key;

    /// <summary>
    /// Collapses the five-argument callback into a tuple and drops the message.
    /// </summary>
    private static (bool All, ICollection<Organization> List, Organization Users, string Code) Organizations(OrganizationAdminService service, string key, string customerId) =>
        Await<(bool, ICollection<Organization>, Organization, string)>(done =>
            service.GetAllOrganizations(key, customerId, (all, list, users, code, message) => done.SetResult((all, list, users, code))));

    /// <summary>
    /// Prepares the layer, has Zipper zip a shapefile with the given .dbf fields and a style as the
    /// publisher lays them out, uploads the zip and asks the server to check it.
    /// </summary>
    private (PrepareForUploadResult Prepared, ValidationResult Validation) Upload(HostedDataService service, string key, string layer, params string[] fields)
    {
        var prepared = Await<PrepareForUploadResult>(done => service.PrepareForUpload(key, "110", layer, layer, "shp", (r, c, m) => done.SetResult(r)));

        // Each upload gets its own folder under the fixture's work directory, so repeated uploads
        // of one layer name don't collide and the fixture removes them all at the end.
        var tempDir = Directory.CreateDirectory(Path.Combine(fixture.WorkDir, Guid.NewGuid().ToString("N"))).FullName;
        var folder = Path.Combine(tempDir, layer);
        var shapeData = Directory.CreateDirectory(Path.Combine(folder, "shapeData")).FullName;
        // The .shp, .shx and .prj files hold only their own extension as text. Only the .dbf
        // carries structure.
        foreach (var part in new[] { ".shp", ".shx", ".prj" }) File.WriteAllText(Path.Combine(shapeData, layer + part), part);
        // This is a dBase header: 32 bytes, then one 32-byte descriptor per field, then a 0x0D
        // terminator. Two fields give 32 + 64 + 1 = 97 bytes.
        var dbf = new byte[32 + 32 * fields.Length + 1];
        // Offset 8 holds the header length as a 16-bit value. The file has no records, so the
        // header length equals the array length.
        BitConverter.GetBytes((ushort)dbf.Length).CopyTo(dbf, 8);
        for (var i = 0; i < fields.Length; i++)
        {
            // Each descriptor starts with the field name, with type C (character) at byte 11 and
            // length 20 at byte 16.
            Encoding.ASCII.GetBytes(fields[i]).CopyTo(dbf, 32 + 32 * i);
            dbf[32 + 32 * i + 11] = (byte)'C';
            dbf[32 + 32 * i + 16] = 20;
        }
        dbf[dbf.Length - 1] = 0x0D;
        File.WriteAllBytes(Path.Combine(shapeData, layer + ".dbf"), dbf);
        File.WriteAllText(Path.Combine(folder, "style.sld"), "<StyledLayerDescriptor/>");
        // The folder is zipped the way the publisher zips it, and the zip lands beside the folder
        // as the layer name plus .Zip.
        new Zipper(tempDir).Zip(layer, folder, true, true, folder);
        var zipPath = Path.Combine(tempDir, layer + ".Zip");

        var upload = Await<UploadResult>(done => service.UploadData(key, "110", layer, layer, "shp", zipPath, (r, c, m) => done.SetResult(r)));
        // NotifyFinished on the upload's job id returns the validation result, whose JobId is the
        // one later submitted.
        return (prepared, Await<ValidationResult>(done => service.NotifyFinished(key, upload.JobId, (r, c, m) => done.SetResult(r))));
    }
}
