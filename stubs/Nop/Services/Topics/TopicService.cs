// Stand-in for the host's topic service.
using Nop.Core.Domain.Topics;
using Nop.Data;

namespace Nop.Services.Topics;

public interface ITopicService
{
    Task<IList<Topic>> GetAllTopicsAsync(int storeId, bool ignoreAcl = false, bool showHidden = false);
}

public class TopicService(IRepository<Topic> topics) : ITopicService
{
    /// <summary>
    /// storeId and ignoreAcl are ignored here; the host filters topics by store and ACL.
    /// </summary>
    public Task<IList<Topic>> GetAllTopicsAsync(int storeId, bool ignoreAcl = false, bool showHidden = false) =>
        Task.FromResult<IList<Topic>>(topics.Table.Where(t => showHidden || t.Published).OrderBy(t => t.SystemName).ToList());
}
