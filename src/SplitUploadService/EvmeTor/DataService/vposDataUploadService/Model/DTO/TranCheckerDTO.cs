/*
 * Carries a list of order-and-station pairs together with one selected date.
 */
using System;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.Model.DTO
{
    public class TranCheckerDTO
    {
        public List<OrderDTO> orders { get; set; }
        public DateTime selectDate { get; set; }
    }
}
