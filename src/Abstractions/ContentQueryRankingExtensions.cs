/*
 * Sets ranking behaviour on content queries: the ranking mode, a minimum score and the
 * keyword-versus-vector weighting. Each extension accepts only the library's ContentQuery<T> and
 * throws InvalidOperationException with the runtime type name otherwise. It returns the concrete
 * query's own result typed as IOrderedContentQuery<T>, so ranking choices move the chain into its
 * ordered form.
 */
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    public static class ContentQueryRankingExtensions
    {
        /// <summary>
        /// Specifies the search engine's ranking mode and additional settings for ranking.
        /// </summary>
        public static IOrderedContentQuery<T> WithRankingMode<T>(this IContentQuery<T> query, RankingMode rankingMode)
            where T : class, IContentData
        {
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(WithRankingMode)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
            // The concrete method's result is returned rather than the incoming reference, which
            // is what gives the ordered return type.
            return contentQuery.WithRankingMode(rankingMode);
        }

        /// <summary>
        /// Specifies a threshold score for the ranking.
        /// If set, the ranker only returns documents with a score higher than the minimum score.
        /// </summary>
        public static IOrderedContentQuery<T> WithMinimumScore<T>(this IContentQuery<T> query, float minimumScore)
            where T : class, IContentData
        {
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(WithMinimumScore)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
            // The minimumScore value is not range-checked here; negative or NaN values reach
            // ContentQuery<T>.WithMinimumScore unchanged.
            return contentQuery.WithMinimumScore(minimumScore);
        }

        /// <summary>
        /// Specifies the relative contribution of keyword versus vector recall for scoring. Use 0 to rank using a vector recall only, 1 to rank using a keyword recall only, or any value in between to boost the keyword or semantic recall.
        /// </summary>
        public static IOrderedContentQuery<T> WithSemanticWeight<T>(this IContentQuery<T> query, float semanticWeight)
            where T : class, IContentData
        {
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(WithSemanticWeight)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
            // The semanticWeight value is forwarded as given, with no clamping or range check in
            // this method.
            return contentQuery.WithSemanticWeight(semanticWeight);
        }
    }
}
