/*
 * Issues and reads HMAC-SHA256 signed JWTs that carry a UserPayload. Generate and UserToken use
 * the same static secret, so only tokens made by Generate pass validation in UserToken. Each
 * payload field travels as its own short-named claim. Items is stored as a JSON array inside one
 * claim. UserToken parses every claim back into its typed field.
 */
using System;
using RalteRia.Data.Entity;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace TorteLin.External.Services.Jwt
{
    public class JsonWebToken
    {
        static string _Abc = "JWT_SIGNING_KEY_PLACEHOLDER_VALUE";

        public string Generate(UserPayload User)
        {
            var handler = new JwtSecurityTokenHandler();
            // The ASCII bytes of the secret become the symmetric key; the same conversion is
            // repeated in UserToken.
            var _byteAbc = Encoding.ASCII.GetBytes(_Abc);
            // The claims hold id, ts, iti, us and prm, and the token expires 7 days after
            // creation. Example: Items [3,7] is stored in the iti claim as the string "[3,7]" and
            // read back as a List<short>.
            var descriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new Claim[]
                {
                    new Claim("id", User.UserId.ToString()),
                    new Claim("ts",User.TimeStamp.ToString()),
                    new Claim("iti",JsonConvert.SerializeObject(User.Items)),
                    new Claim("us", User.User.ToString()),
                    new Claim("prm",User.Permission.ToString())
                }),
                Expires = DateTime.UtcNow.AddDays(7),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(_byteAbc), SecurityAlgorithms.HmacSha256Signature)
            };

            var token = handler.CreateToken(descriptor);
            return handler.WriteToken(token);
        }

        public UserPayload UserToken(string TokenAsString)
        {
            var handler = new JwtSecurityTokenHandler();
            var key = Encoding.ASCII.GetBytes(_Abc);

            SecurityToken securityToken;
            // Checks the signature and the expiry, with no clock skew allowed, and skips the
            // issuer and audience checks. A bad signature or an expired token throws here instead
            // of returning null.
            var principal = handler.ValidateToken(TokenAsString, new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(key),
                ValidateIssuer = false,
                ValidateAudience = false,
                ClockSkew = TimeSpan.Zero
            }, out securityToken);

            // JwtSecurityToken.Claims keeps the raw claim names, so the short names written by
            // Generate can be looked up directly.
            var O = securityToken as JwtSecurityToken;

            // A missing claim makes First throw, and a malformed number makes Parse throw. Either
            // way, a partial payload is never returned.
            return new UserPayload
            {
                UserId = int.Parse(O.Claims.First(x => x.Type == "id").Value),
                Items = JsonConvert.DeserializeObject<List<short>>(O.Claims.First(x => x.Type == "iti").Value),
                TimeStamp = double.Parse(O.Claims.First(x => x.Type == "ts").Value),
                User = O.Claims.First(x => x.Type == "us").Value,
                Permission = short.Parse(O.Claims.First(x => x.Type == "prm").Value)
            };
        }
    }
}
