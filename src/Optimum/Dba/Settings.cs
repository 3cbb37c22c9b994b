using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Optimum.Library;

namespace Optimum.Dba;

/// <summary>
/// The vendor's settings of the connected database, read from its one DbaSettings row, and the
/// file store that keeps the attachment files. The store is a web folder at FilesUrl: a file
/// lives at FilesUrl/database/module/object/record/name, the same address GetFileUrl gives, and
/// every request signs in as the web user.
/// </summary>
public class Settings
{
    /// <summary>
    /// Lower-case, with the dot, as Attachment compares them; these are the kinds BitmapFactory
    /// can decode, so they are the ones that can be scaled down.
    /// </summary>
    public static ICollection<string> ImageExtensions { get; } = Array.AsReadOnly(new[]
    {
        FileExtension.Jpg, FileExtension.Jpeg, FileExtension.Png, FileExtension.Bmp, FileExtension.Gif, FileExtension.Webp
    });

    private readonly Server server;
    private string customContentKey;
    private string webUsername;
    private string webPassword;
    private string filesUrl;

    public Settings(Server server)
    {
        this.server = server ?? throw new ArgumentNullException(nameof(server));
    }

    /// <summary>
    /// The custom namespaces of this database, joined by '+'.
    /// </summary>
    public string CustomContentKey => customContentKey ??= GetSetting("CustomContentKey");
    public string WebUsername => webUsername ??= GetSetting("WebUsername");
    public string WebPassword => webPassword ??= GetSetting("WebPassword");
    private string FilesUrl => filesUrl ??= GetSetting("FilesUrl");

    /// <summary>
    /// Stores the file as folder/name and returns the stored size. An image larger than
    /// maxDimension on either side is scaled down first, so the returned size is that of the
    /// scaled copy.
    /// </summary>
    public long UploadFile(string folder, string name, FileInfo file, int? maxDimension)
    {
        if (!folder.HasValue()) throw new ArgumentNullException(nameof(folder));
        if (!name.HasValue()) throw new ArgumentNullException(nameof(name));
        if (file == null) throw new ArgumentNullException(nameof(file));

        FileInfo upload = file;
        if (maxDimension != null && ImageExtensions.Contains(file.Extension.ToLower()))
        {
            // Only the bounds are read here; Resize2File always halves the image at least, so it
            // runs only when the image is larger than the limit.
            var options = new Android.Graphics.BitmapFactory.Options { InJustDecodeBounds = true };
            Android.Graphics.BitmapFactory.DecodeFile(file.FullName, options);
            if (options.OutWidth > maxDimension || options.OutHeight > maxDimension)
                upload = Tools.Resize2File(file.FullName, maxDimension.Value);
        }

        Uri uri = GetFileUri("{0}/{1}".Arguments(folder, name));
        using (HttpClient httpClient = CreateHttpClient())
        using (FileStream stream = upload.OpenRead())
        using (HttpResponseMessage response = httpClient.PutAsync(uri, new StreamContent(stream)).Result)
            EnsureSuccess(response, "PUT", uri);

        return upload.Length;
    }

    /// <summary>
    /// Writes the stored file over target.
    /// </summary>
    public void DownloadFile(string file, FileInfo target)
    {
        if (!file.HasValue()) throw new ArgumentNullException(nameof(file));
        if (target == null) throw new ArgumentNullException(nameof(target));

        Uri uri = GetFileUri(file);
        using (HttpClient httpClient = CreateHttpClient())
        using (HttpResponseMessage response = httpClient.GetAsync(uri).Result)
        {
            EnsureSuccess(response, "GET", uri);
            using (FileStream stream = target.Create())
                response.Content.ReadAsStreamAsync().Result.CopyTo(stream);
        }
    }

    /// <summary>
    /// A file the store no longer has counts as deleted, so its attachment row can still go.
    /// </summary>
    public void DeleteFile(string file)
    {
        if (!file.HasValue()) throw new ArgumentNullException(nameof(file));

        Uri uri = GetFileUri(file);
        using (HttpClient httpClient = CreateHttpClient())
        using (HttpResponseMessage response = httpClient.DeleteAsync(uri).Result)
            if (response.StatusCode != HttpStatusCode.NotFound)
                EnsureSuccess(response, "DELETE", uri);
    }

    /// <summary>
    /// The address of a file in the store, with namePlaceholder left as given in place of the
    /// file name so that a query can put each row's name there. Null when the database names no
    /// file store.
    /// </summary>
    public string GetFileUrl(string dbName, string moduleId, string objectId, string recordId, string namePlaceholder)
    {
        if (!FilesUrl.HasValue())
            return null;

        return "{0}/{1}/{2}/{3}/{4}/{5}".Arguments(FilesUrl.Trim().TrimEnd('/'), dbName, moduleId, objectId, recordId, namePlaceholder);
    }

    private string GetSetting(string columnName) =>
        Tools.GetDataCell("select {0} from DbaSettings".Arguments(columnName), server).ToStr();

    private Uri GetFileUri(string file)
    {
        if (!FilesUrl.HasValue())
            throw new Exception("The database settings (DbaSettings) name no file store for attachments.");

        return new Uri("{0}/{1}".Arguments(FilesUrl.Trim().TrimEnd('/'), file));
    }

    private HttpClient CreateHttpClient()
    {
        var httpClient = new HttpClient();
        if (WebUsername.HasValue())
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes("{0}:{1}".Arguments(WebUsername, WebPassword))));
        return httpClient;
    }

    private static void EnsureSuccess(HttpResponseMessage response, string method, Uri uri)
    {
        if (!response.IsSuccessStatusCode)
            throw new Exception("{0} {1}\n\n{2} {3}".Arguments((int)response.StatusCode, response.ReasonPhrase, method, uri));
    }
}
