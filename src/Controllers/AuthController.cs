/*
 * Issues JWT bearer tokens in exchange for an email and password. Login looks up an active user
 * (status 1) by email, checks the password against the stored BCrypt hash, and on success signs a
 * token with HMAC-SHA256. The key, issuer and audience for the token are read from the Jwt section
 * of configuration. Every outcome comes back in a ResponseLoginViewModel whose code and status
 * fields report success or failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace SignalBroker.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class AuthController : ControllerBase
    {
        private IConfiguration _config;
        private readonly SignalDataContext _db;
        private readonly AppSettings _options;
        
        public AuthController(IConfiguration config, SignalDataContext context, IOptions<AppSettings> options)
        {
            _config = config;
            _db = context;
            _options = options.Value;
        }

        [Route("login")]
        [HttpPost]
        public async Task<ResponseLoginViewModel> Login(LoginViewModel content)
        {
            var response = new ResponseLoginViewModel();
            // Only users with status 1 can log in; an unknown email and an inactive account get
            // the same failure body.
            var user = await _db.USERs
                            .Where(x => x.email == content.email && x.status == 1)
                            .FirstOrDefaultAsync();
            if (user == null)
            {
                response.code = 401;
                response.status = false;
                response.user_id = null;
                response.username = null;
                response.role = null;
                response.message = "Authentication failed";
                response.token = "";
                return response;
            }

            // Verify hashes the given password with the salt and cost stored in user.password and
            // compares the result with the stored hash.
            bool isMatch = BCrypt.Net.BCrypt.Verify(content.password, user.password, false, BCrypt.Net.HashType.SHA384);

            if (isMatch)
            {
                // Whatever validates these tokens must use the same Jwt:Key value, turned into
                // bytes as UTF-8.
                var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["Jwt:Key"]));
                var credential = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

                var claims = new List<Claim>();

                // Jti gets a fresh GUID, so no two tokens are the same even for the same user.
                // user_id appears both as sub and as its own claim.
                claims.Add(new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()));
                claims.Add(new Claim(JwtRegisteredClaimNames.Sub, user.user_id));
                claims.Add(new Claim("username", user.username));
                claims.Add(new Claim("user_id", user.user_id));
                claims.Add(new Claim("role", user.role));


                var _issuer = _config["Jwt:Issuer"];
                var _audience = _config["Jwt:Audience"];
                // Tokens last 60 minutes; the local time given here is turned into UTC when exp is
                // written. With notBefore set to null, no nbf claim is added.
                var _expires = DateTime.Now.AddMinutes(60);

                var token = new JwtSecurityToken(issuer: _issuer, 
                                                audience: _audience, 
                                                claims: claims, 
                                                notBefore: null,
                                                expires: _expires,
                                                signingCredentials: credential);

                // WriteToken turns the token into the compact three-part string of header, payload
                // and signature.
                var strtoken = new JwtSecurityTokenHandler().WriteToken(token);

                response.code = 200;
                response.status = true;
                response.user_id = user.user_id;
                response.username = user.username;
                response.role = user.role;
                response.message = "Authentication success";
                response.token = strtoken;
            }
            else
            {
                // This is the same body as the unknown-user path, so a caller cannot tell which
                // check failed.
                response.code = 401;
                response.status = false;
                response.user_id = null;
                response.username = null;
                response.role = null;
                response.message = "Authentication failed";
                response.token = "";
            }
            
            return response;
        }
    }
}
