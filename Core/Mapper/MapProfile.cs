/*
 * Lets AutoMapper copy Number, QR and LastInvoiceNumber from TerminalSettings onto Terminal.
 */
using AutoMapper;
using Core.DB.Models;
using Core.Sendy.Models.Responses;

namespace Core.Mapper
{
    public class MapProfile : Profile
    {
        public MapProfile()
        {
            CreateMap<TerminalSettings, Terminal>();
        }
    }
}
