/*
 * Id reader typed to the article detail activity, taking only a label.
 */
using Optimum.Library;

namespace Optimum.Trd.ArticleId;

class Reader : IdReader<Articles.Detail>
{
    public Reader(string label) : base(label) { }
}
