/*
 * Types for a paged request for a user's cars, and the response that wraps the returned CarClass
 * list. ProductModel reuses PagerParams for paging in the same way.
 */
using System.Collections.Generic;

namespace Mint.Model
{
    public class PagerParams
    {
        public int TotalCount { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
    public class CarListRequest
    {
        public PagerParams PagerParams { get; set; }
        public int CarInfoId { get; set; }
        public int UserRole { get; set; }
        public int UserId { get; set; }
    }


    public class CarListReposne:ResponseBaseClass
    {
        public List<CarClass> data { get; set; }
    }
}
