/*
 * Response that lists contacts as CompleteClient records, alongside Ok and Message.
 */
using System.Collections.Generic;
using RalteRia.Data.Entity;

namespace RalteRia.Data.Response
{
    public class ClientContactsResponse : BaseResponse
    {
        public List<CompleteClient> Contacts { get; set; }
    }
}
