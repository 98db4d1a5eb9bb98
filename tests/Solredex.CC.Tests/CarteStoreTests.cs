/*
 * Checks, without a server, the local card store and two model behaviours. The first test takes
 * one card through UserInfoDAL's create, read, update, second create, list and delete, storing
 * each time an AccountInfoModel serialized by P2PHelper and reading it back. The other two tests
 * check the SearchFlicker change notifications and a group's ShowName.
 */
using System.IO;

using Solredex.CC.AppStaticHelper;
using Solredex.CC.MainModel;
using Solredex.CC.MainService;
using Xunit;

namespace Solredex.CC.Tests
{
    public class CarteStoreTests
    {
        [Fact]
        public void Card_IsSavedReadUpdatedSavedAgainListedAndDeleted()
        {
            // Path.GetTempFileName makes a new empty file, so the store starts with no cards and
            // GetList later sees only card 3.
            UserInfoDAL userDAL = new UserInfoDAL(Path.GetTempFileName());
            AccountInfoModel account = new AccountInfoModel() { AccountID = 3, RealName = "王芳", GroupID = 1 };
            // a card of an account bound in the tree: its listeners are not saved
            account.PropertyChanged += (sender, e) => { };
            userDAL.Create(new CarteInfoModel() { CarteID = 3, Carte = P2PHelper.GetBinaryFormatData(account) });

            // as UserInfoControl.menuItem_Click moves it
            AccountInfoModel card = (AccountInfoModel)P2PHelper.RetrieveObject(userDAL.GetModel(3).Carte);
            card.GroupID = null;
            userDAL.Update(new CarteInfoModel() { CarteID = 3, Carte = P2PHelper.GetBinaryFormatData(card) });
            // GroupID was 1 when saved, so reading back null shows that Update replaced the stored
            // bytes.
            Assert.Null(((AccountInfoModel)P2PHelper.RetrieveObject(userDAL.GetModel(3).Carte)).GroupID);

            // the hourly sync saves it again under the same CarteID
            card.RealName = "王芳芳";
            // Assert.Single below expects a Create with an existing CarteID to replace that card,
            // not to add a second one.
            userDAL.Create(new CarteInfoModel() { CarteID = 3, Carte = P2PHelper.GetBinaryFormatData(card) });
            CarteInfoModel saved = Assert.Single(userDAL.GetList());
            Assert.Equal("王芳芳", ((AccountInfoModel)P2PHelper.RetrieveObject(saved.Carte)).RealName);

            userDAL.Delete(3);
            Assert.Null(userDAL.GetModel(3));
            Assert.Empty(userDAL.GetList());
        }

        [Fact]
        public void SearchFlicker_NotifiesBothChanges()
        {
            // CitiesSelectCarte sets it true then false: the tree sees both, so the contact flickers
            AccountInfoModel account = new AccountInfoModel();
            int changes = 0;
            account.PropertyChanged += (sender, e) => changes += e.PropertyName == "SearchFlicker" ? 1 : 0;
            account.SearchFlicker = true;
            account.SearchFlicker = false;

            Assert.Equal(2, changes);
        }

        [Fact]
        public void ShowName_IsGroupNameWithFriendCount()
        {
            CarteGroup group = new CarteGroup() { GroupName = "我的好友" };
            group.FriendList.Add(new AccountInfoModel());
            group.FriendList.Add(new AccountInfoModel());
            TreeViewInfoHelper.RefreshShowGroupName(group);

            Assert.Equal("我的好友 (2)", group.ShowName);
        }
    }
}
