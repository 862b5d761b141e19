/* Stand-in for the native payment terminal library Connection.Layer.C.Lib (a device driver the machines lack).
 * It exports the MobilePosAdapter_* functions that 003 PaxLibApi calls, in the layouts of 003's src/Model types:
 * each operation completes at once, fills its result from the request and posts its completion event. */
#include <stdio.h>
#include <string.h>

enum { NO_EVENT, STARTED, POSCONNECTION, DLLCOMPLETED, PAYMENTCOMPLETED, REVERSALCOMPLETED, REFUNDCOMPLETED,
       TOTALCOMPLETED, CLEARCOMPLETED, CLOSESESSIONCOMPLETED, DATAACQUISITIONCOMPLETED, SENDFILETOPOSCOMPLETED,
       CARDINTERACTIONCOMPLETED, POSSOFTWAREUPDATECOMPLETED, STATUSCHANGED, READNATIONALCARDCOMPLETED,
       PREAUTHORIZATIONCOMPLETED };
enum { CONNECTED_ONLINE = 0, NOT_CONNECTED = 3 };

typedef struct { int transactionResult; char idtrx[17]; char terminalId[17]; } TransactionResult;
typedef struct { int DeviceIdentifier, CommDeviceType; char DeviceName[64]; int UsbVendorId, UsbProductId;
                 char IpAddress[64]; int IpPort; char MacAddress[32]; } ConnectRequest;
typedef struct { char posId[100], terminalId[100], softwareVersion[100]; } PosInfo;
typedef struct { TransactionResult responseBase; int dllResult; } DllResult;
typedef struct { TransactionResult responseBase; char cardData[256]; } ReadNationalCardResult;
typedef struct { TransactionResult responseBase; int amount; char authorizationCode[17]; } PaymentResult;
typedef struct { TransactionResult responseBase; char paymentIdtrx[17]; } ReversalResult;
typedef struct { TransactionResult responseBase; int amount; } RefundResult;
typedef struct { TransactionResult responseBase; int amount; char preAuthorizationCode[17]; } PreAuthorizationResult;
typedef struct { TransactionResult responseBase; char totals[17]; } TotalResult;
typedef struct { TransactionResult responseBase; char response[256]; } CardInteractionResult;
typedef struct { char command[256]; } CardInteractionRequest;
typedef struct { char idtrx[17]; int timeout; } DataAcquisitionRequest;
typedef struct { TransactionResult responseBase; char data[256]; } DataAcquisitionResult;
typedef struct { char stan[17]; char date[17]; } RetroactiveReversalData;

static int event, started, status = NOT_CONNECTED, total, softwareUpdateResult;
static char user[64], device[64];
static const char terminal[] = "TID00001";
static TransactionResult last;
static DllResult dllResult;
static ReadNationalCardResult nationalCard;
static PaymentResult payment;
static ReversalResult reversal;
static RefundResult refund;
static PreAuthorizationResult preAuthorization;
static TotalResult totals;
static CardInteractionResult cardInteraction;
static DataAcquisitionResult dataAcquisition;

#define COPY(dst, src) snprintf((dst), sizeof(dst), "%s", (src) ? (src) : "")

static TransactionResult done(const char *tid, const char *idtrx, int result)
{
	TransactionResult r = { result };
	COPY(r.idtrx, idtrx);
	COPY(r.terminalId, tid);
	last = r;
	return r;
}

void MobilePosAdapter_startup(void) { started = 1; event = STARTED; }
void MobilePosAdapter_shutdown(void) { started = 0; status = NOT_CONNECTED; event = NO_EVENT; }
void MobilePosAdapter_reboot(void) { status = NOT_CONNECTED; event = STATUSCHANGED; }
int MobilePosAdapter_isStartedUp(void) { return started; }
void MobilePosAdapter_setUserID(const char *id) { COPY(user, id); }
int MobilePosAdapter_getEvent(void) { return event; }
int MobilePosAdapter_getPosStatus(void) { return status; }
int MobilePosAdapter_getCurrentPos(void) { return status == CONNECTED_ONLINE ? 1 : 0; }
void MobilePosAdapter_showPosMenu(void) { }
void MobilePosAdapter_cancelTransaction(void) { event = NO_EVENT; }

int MobilePosAdapter_connectPos(const ConnectRequest *r)
{
	if (!started) return -1;
	COPY(device, r->CommDeviceType == 2 ? r->IpAddress : r->DeviceName);
	status = CONNECTED_ONLINE;
	event = POSCONNECTION;
	return 0;
}

void MobilePosAdapter_disconnectPos(void) { status = NOT_CONNECTED; event = STATUSCHANGED; }

void MobilePosAdapter_getPosId(char *out) { snprintf(out, 100, "POS-%s", device); }
void MobilePosAdapter_getTerminalId(char *out) { snprintf(out, 100, "%s", terminal); }
void MobilePosAdapter_getSoftwareVersion(char *out) { snprintf(out, 100, "stand-in 1.0"); }
void MobilePosAdapter_getPosSoftwareVersion(char *out) { snprintf(out, 100, "pos stand-in 1.0"); }
void MobilePosAdapter_getPosInfo(PosInfo *info)
{
	MobilePosAdapter_getPosId(info->posId);
	MobilePosAdapter_getTerminalId(info->terminalId);
	MobilePosAdapter_getPosSoftwareVersion(info->softwareVersion);
}
TransactionResult *MobilePosAdapter_getLastTransactionResult(void) { return &last; }

void MobilePosAdapter_payment(const char *tid, int amount, const char *idtrx, int online, const char *f47, const char *f48)
{
	payment.responseBase = done(tid, idtrx, amount > 0 ? 0 : 1);
	payment.amount = amount;
	snprintf(payment.authorizationCode, sizeof payment.authorizationCode, "A%s", idtrx);
	total += amount > 0 ? amount : 0;
	event = PAYMENTCOMPLETED;
}
void MobilePosAdapter_cashback(const char *tid, int amount, int cashback, const char *idtrx, const char *filter,
                               const char *f47, const char *f48)
{
	MobilePosAdapter_payment(tid, amount + cashback, idtrx, 1, f47, f48);
}
PaymentResult *MobilePosAdapter_getPaymentResult(void) { return &payment; }

static void reverse(const char *tid, const char *paymentIdtrx, const char *idtrx)
{
	int found = strcmp(paymentIdtrx, payment.responseBase.idtrx) == 0 && payment.amount > 0;
	reversal.responseBase = done(tid, idtrx, found ? 0 : 1);
	COPY(reversal.paymentIdtrx, paymentIdtrx);
	if (found) { total -= payment.amount; payment.amount = 0; }
	event = REVERSALCOMPLETED;
}
void MobilePosAdapter_reversePayment(const char *tid, const char *p, const char *idtrx) { reverse(tid, p, idtrx); }
void MobilePosAdapter_reversePaymentExt(const char *tid, const char *p, const char *idtrx, const char *f47, const char *f48) { reverse(tid, p, idtrx); }
void MobilePosAdapter_reverseReactivePayment(const char *tid, const char *p, const char *idtrx, const RetroactiveReversalData *d,
                                             const char *f47, const char *f48) { reverse(tid, p, idtrx); }
ReversalResult *MobilePosAdapter_getReversalResult(void) { return &reversal; }

void MobilePosAdapter_refund(const char *tid, int amount, const char *idtrx)
{
	refund.responseBase = done(tid, idtrx, amount > 0 ? 0 : 1);
	refund.amount = amount;
	total -= amount;
	event = REFUNDCOMPLETED;
}
RefundResult *MobilePosAdapter_getRefundResult(void) { return &refund; }

static void authorize(const char *tid, int amount, const char *idtrx, const char *code)
{
	preAuthorization.responseBase = done(tid, idtrx, amount > 0 ? 0 : 1);
	preAuthorization.amount = amount;
	COPY(preAuthorization.preAuthorizationCode, code && *code ? code : idtrx);
	event = PREAUTHORIZATIONCOMPLETED;
}
void MobilePosAdapter_preAuthorization(const char *tid, int amount, const char *idtrx, const char *f47, const char *f48) { authorize(tid, amount, idtrx, NULL); }
void MobilePosAdapter_integrativeAuthorization(const char *tid, int amount, const char *idtrx, const char *code, const char *pan,
                                               const char *acq, const char *svc, const char *f47, const char *f48) { authorize(tid, amount, idtrx, code); }
void MobilePosAdapter_closePreAuthorization(const char *tid, int amount, const char *idtrx, const char *code, const char *pan,
                                            const char *acq, const char *svc, const char *f47, const char *f48) { authorize(tid, amount, idtrx, code); }
void MobilePosAdapter_mitPreAuthorization(const char *tid, int amount, const char *idtrx, int op, const char *code, const char *pan,
                                          const char *acq, const char *svc, const char *f47, const char *f48) { authorize(tid, amount, idtrx, code); }
PreAuthorizationResult *MobilePosAdapter_getPreAuthorizationResult(void) { return &preAuthorization; }

static void report(const char *tid)
{
	totals.responseBase = done(tid, "", 0);
	snprintf(totals.totals, sizeof totals.totals, "%d", total);
	event = TOTALCOMPLETED;
}
void MobilePosAdapter_localTotals(const char *tid) { report(tid); }
void MobilePosAdapter_dailyTotals(const char *tid) { report(tid); }
void MobilePosAdapter_hostTotals(const char *tid) { report(tid); }
TotalResult *MobilePosAdapter_getTotalResult(void) { return &totals; }
void MobilePosAdapter_closeSession(const char *tid) { done(tid, "", 0); total = 0; event = CLOSESESSIONCOMPLETED; }

void MobilePosAdapter_dll(const char *tid, int bankHost, const char *idtrx, const char *flags)
{
	dllResult.responseBase = done(tid, idtrx, 0);
	dllResult.dllResult = bankHost;
	event = DLLCOMPLETED;
}
DllResult *MobilePosAdapter_getDllResult(void) { return &dllResult; }

void MobilePosAdapter_cardInteraction(const char *command)
{
	cardInteraction.responseBase = done(terminal, "", 0);
	snprintf(cardInteraction.response, sizeof cardInteraction.response, "OK %s", command);
	event = CARDINTERACTIONCOMPLETED;
}
void MobilePosAdapter_cardInteractionRequest(const CardInteractionRequest *r) { MobilePosAdapter_cardInteraction(r->command); }
CardInteractionResult *MobilePosAdapter_getCardInteractionResultAscii(void) { return &cardInteraction; }

void MobilePosAdapter_dataAcquisition(const DataAcquisitionRequest *r)
{
	dataAcquisition.responseBase = done(terminal, r->idtrx, 0);
	snprintf(dataAcquisition.data, sizeof dataAcquisition.data, "acquired %s", r->idtrx);
	event = DATAACQUISITIONCOMPLETED;
}
DataAcquisitionResult *MobilePosAdapter_getDataAcquisitionResult(void) { return &dataAcquisition; }

/* No card lies on the stand-in: the read completes with no card data. */
void MobilePosAdapter_readNationalCard(const char *idtrx, int timeout, int type)
{
	nationalCard.responseBase = done(terminal, idtrx, 1);
	nationalCard.cardData[0] = 0;
	event = READNATIONALCARDCOMPLETED;
}
ReadNationalCardResult *MobilePosAdapter_getReadNationalCard(void) { return &nationalCard; }

void MobilePosAdapter_sendFileRequestToPos(const char *path, int type, const char *owner) { event = SENDFILETOPOSCOMPLETED; }
void MobilePosAdapter_posSoftwareUpdate(const char *path) { softwareUpdateResult = 4; event = POSSOFTWAREUPDATECOMPLETED; }
int MobilePosAdapter_getPosSoftwareUpdateResult(void) { return softwareUpdateResult; }
