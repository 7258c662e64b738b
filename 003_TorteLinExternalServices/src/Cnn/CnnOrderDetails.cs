namespace TorteLin.External.Services.Cnn
{
    /// <summary>
    /// Meant for the order details lookup shown below. Get has no body and returns nothing.
    /// </summary>
    public class CnnOrderDetails
    {
        //        2) GET https://cpnclub.co.il/api/v1/order/[code]/details?token=[token]

        //        - [code] - is The voucher code(the code fromm the file as well.)
        //        - [token] - is the authentication token(recieved seperately.)

        //        Response {"id":677261,"code":"0031253","eshtereCode":null,"eshtereExpiration":null,"redeemed":false,"redeem_count_left":2,"redeem_count":0,"expiration_date":"2019-12-10","restaurant_id":2076,"muted":false,"trial":false,"dispute":false}


        public void Get()
        {

        }

    }

}
