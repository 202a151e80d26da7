/*
 * Fetches "what's new" posts and hands them to a caller's callback. NewFeaturesRequesterV4
 * requests an XML document from the server, deserializes it into a tree of keyed RawPost items,
 * and turns each top-level item into a Post whose content holds text and image entries. Image
 * entries start downloads of their own, and _pendingImages and _posts together decide when the
 * finished list is delivered. Failures produce a null callback. NewFeaturesRequesterV5 skips the
 * network and reports an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// One news entry, built by ConvertRawPostToPost. Date is derived from Timestamp, and content stays
/// null when the source item has no "content" child.
/// </summary>
public class Post
{
    public string Title { get; set; }
    public double Timestamp { get; set; }
    public DateTime Date { get; set; }
    public Content content { get; set; }

    public class Content
    {
        public Content()
        {
            Items = new List<object>();
        }

        /// <summary>
        /// Display-ordered entries: paragraph and list strings, plus downloaded image textures once
        /// any leftover placeholders are removed.
        /// </summary>
        public List<object> Items { get; set; }
    }
}

public interface INewFeaturesRequester
{
    void Request(Action<List<Post>> onNewFeaturesRequestCallback);
}

public class NewFeaturesRequesterV4 : INewFeaturesRequester
{
    /// <summary>
    /// Kept in a field so the asynchronous response and image handlers can reach it.
    /// </summary>
    private Action<List<Post>> _onNewFeaturesRequestCallback;
    private readonly INetwork _network;
    private readonly API _api;
    /// <summary>
    /// Shared sentinel that reserves an item's slot until its image arrives. DeliverPosts removes
    /// it by reference, so only slots whose download gave no texture are dropped.
    /// </summary>
    private static readonly object ImagePlaceholder = new object();
    /// <summary>
    /// Image downloads started but not yet answered: incremented during conversion, decremented in
    /// each image callback.
    /// </summary>
    private int _pendingImages;
    private List<Post> _posts;

    private NewFeaturesRequesterV4(INetwork network, API api)
    {
        _network = network;
        _api = api;
    }
    public void Request(Action<List<Post>> onNewFeaturesRequestCallback)
    {
        _onNewFeaturesRequestCallback = onNewFeaturesRequestCallback
                                        ?? throw new ArgumentNullException(nameof(onNewFeaturesRequestCallback));

        var url = $"{_api.Url}/data/whatsnew/getdisplay3dposts";
        _network.SendRequestAsync(url, OnTumblrInfosAvailable);
    }

    private void OnTumblrInfosAvailable(IHttpResponse response)
    {
        if (response.StatusDone)
        {
            try
            {
                var reader = new XmlTextReader(new StringReader(response.Text));
                // Prohibiting DTDs and clearing the resolver keeps the parser from processing
                // document type definitions or fetching external resources named in the response.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                var xml = new XmlSerializer(typeof(TumblrInfos));
                
                var infos = (TumblrInfos) xml.Deserialize(reader);
                // A missing or empty post list falls through to the null callback below.
                if (infos?.rawPosts != null && infos.rawPosts.Count > 0)
                {
                    // While _posts is null, image callbacks that finish during conversion cannot
                    // deliver a half-built list. The check below then covers downloads that all
                    // completed before conversion returned.
                    _posts = null;
                    _posts = ConvertRawInfosToPosts(infos);
                    // If downloads remain, the last image callback delivers instead.
                    if (_pendingImages == 0)
                        DeliverPosts();
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error deserializing Posts. Exception :\n" + ex, null);
            }
        }
        
        _onNewFeaturesRequestCallback(null);
    }

    private void DeliverPosts()
    {
        foreach (var post in _posts)
            post.content?.Items.RemoveAll(item => item == ImagePlaceholder);
        _onNewFeaturesRequestCallback(_posts);
    }

    private List<Post> ConvertRawInfosToPosts(TumblrInfos rawInfos)
    {
        var posts = new List<Post>();
        foreach (var rawPost in rawInfos.rawPosts)
        {
            var post = ConvertRawPostToPost(rawPost);
            posts.Add(post);
        }

        return posts;
    }

    /// <summary>
    /// Children are matched by Key. Unknown keys are ignored, and a repeated key overwrites the
    /// earlier value.
    /// </summary>
    private Post ConvertRawPostToPost(RawPost rawPost)
    {
        var post = new Post();
        foreach (var child in rawPost.Children)
        {
            switch (child.Key)
            {
                case "timestamp":
                    post.Timestamp = Convert.ToDouble(child.Text);
                    post.Date = DateUtils.TimestampToDateTime(post.Timestamp);
                    break;
                case "title":
                    post.Title = child.Text;
                    break;
                case "content":
                    post.content = ConvertRawPostChildrenToPostContent(child.Children);
                    break;
            }
        }

        return post;
    }

    private Post.Content ConvertRawPostChildrenToPostContent(List<RawPost> rawPostchildren)
    {
        var content = new Post.Content();
        foreach (var child in rawPostchildren)
        {
            foreach (var innerChild in child.Children)
            {
                switch (innerChild.Key)
                {
                    case "paragraph":
                        content.Items.Add(innerChild.Text);
                        break;
                    case "list":
                        // For list children "a" and "b" this builds "- a\n- b", with no trailing
                        // newline. A list with no children adds nothing.
                        var listElementsString = "";
                        foreach (var listElement in innerChild.Children)
                        {
                            if (innerChild.Children.IndexOf(listElement) == innerChild.Children.Count - 1) //If last element of the list
                                listElementsString += "- " + listElement.Text;
                            else
                            {
                                listElementsString += "- " + listElement.Text + "\n";
                            }
                        }

                        if (string.IsNullOrEmpty(listElementsString))
                            break;

                        content.Items.Add(listElementsString);
                        break;
                    case "img":
                        // The index is taken before the placeholder is added, so the callback
                        // replaces exactly that slot. For example, after two paragraphs the image
                        // takes index 2.
                        var currentIndex = content.Items.Count;
                        content.Items.Add(ImagePlaceholder);
                        _pendingImages++;
                        // The item's text is used as the image address.
                        _network.SendRequestAsync(innerChild.Text, response =>
                        {
                            if (response.Texture != null)
                                content.Items[currentIndex] = response.Texture;
                            // Only the final outstanding download delivers, and only once
                            // conversion has stored _posts.
                            if (--_pendingImages == 0 && _posts != null)
                                DeliverPosts();
                        });
                        break;
                }
            }
        }

        return content;
    }

    /// <summary>
    /// Mirrors a nested &lt;item key=".." type=".."&gt; element: its text goes to Text and its
    /// nested items to Children.
    /// </summary>
    [XmlRoot(ElementName = "item")]
    public class RawPost
    {
        [XmlAttribute(AttributeName = "key")]
        public string Key { get; set; }

        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        [XmlText]
        public string Text { get; set; }

        [XmlElement(ElementName = "item")]
        public List<RawPost> Children { get; set; }
    }

    /// <summary>
    /// Document root &lt;array&gt;, whose direct &lt;item&gt; children are the posts.
    /// </summary>
    [XmlRoot(ElementName = "array")]
    public class TumblrInfos
    {
        [XmlElement(ElementName = "item")]
        public List<RawPost> rawPosts { get; set; }

        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }
    }
}


/// <summary>
/// Needs no network: it validates the callback, then invokes it synchronously with an empty list.
/// </summary>
public class NewFeaturesRequesterV5 : INewFeaturesRequester
{
    private Action<List<Post>> _onNewFeaturesRequestCallback;
    public void Request(Action<List<Post>> onNewFeaturesRequestCallback)
    {
        _onNewFeaturesRequestCallback = onNewFeaturesRequestCallback ?? throw new ArgumentNullException("onNewFeaturesRequestCallback");

        _onNewFeaturesRequestCallback(new List<Post>());
    }
}
